/*
 * Handles value changes on the model's transducer and calibration parameters. When a transducer-id
 * parameter changes, the before-change handler asks the template model to confirm the change and
 * stores its restart request in templateModelNeedsRestart. The after-change handler then reads
 * that flag, so the two must run as a pair in that order. The after-change handler also replaces
 * the channel's current transducer, deletes the old one if it was temporary, and may restart the
 * template model. The calibration handlers read values from system and setup parameters, keyed by
 * a channel-name suffix, add an entry to the transducer's calibration history, and then refresh it
 * with UpdateCurrentCalibration.
 */
namespace PRIROLOR.BasicEnv.Application
{
    using System;
    using System.Reflection;
    using System.Xml.Schema;

    using PRIROLOR.Platform.Utility;
    using PRIROLOR.BasicEnv.Hardware;

    public partial class Model : ITemplateModelSupport, IModel, IDisposable
    {
        #region Mechanism to be able to know if a template model needs to be restarted

        /// <summary>
        /// Runs before a transducer-id parameter takes a new value and can veto the change by
        /// setting eventArgs.Fail when the template model's ConfirmChange returns false. Only Value
        /// changes are handled; other parts pass through untouched.
        /// </summary>
        private void transducerId_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter transducerIdParam = (IParameter)sender;

            if (eventArgs.Part == ParameterChange.Value)
            {
                // The flag is cleared on every value change so a restart request left by an
                // earlier change cannot leak into this one. If the ChannelUsed setup parameter or
                // the template model is missing, it stays false, and the after-change handler will
                // not restart anything.
                this.templateModelNeedsRestart = false;

                IParameter channelSetupParam = this.setupParameters["ChannelUsed"];

                // The channel is looked up from the sender's name, so this one handler can serve
                // the id parameter of either channel.
                TChannels channel = GetChannel(transducerIdParam.Name);

                if (channelSetupParam != null && this.templateModel != null)
                {
                    // For example, with ChannelUsed set to Channel1 and a sender that maps to Ch2,
                    // the method returns here without asking for confirmation: the flag stays
                    // false and Fail stays unset. With BothChannels, neither check returns, so
                    // confirmation is always asked.
                    if (((ChannelUsed)channelSetupParam.Value == ChannelUsed.Channel1) && (channel != TChannels.Ch1)) return;
                    if (((ChannelUsed)channelSetupParam.Value == ChannelUsed.Channel2) && (channel != TChannels.Ch2)) return;

                    // The field is passed by ref, so ConfirmChange can set it to true;
                    // transducerId_AfterChange reads it later to decide on a restart.
                    if (!this.templateModel.ConfirmChange(ConfirmedChange.CurrentTransducer, ref this.templateModelNeedsRestart))
                    {
                        eventArgs.Fail = true;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a confirmed transducer-id change. For FFT templates it sets SuspendYAxisUpdate
        /// to true around the swap and back to false afterwards. It looks up the new transducer in
        /// the database and makes it the channel's current one. It deletes the outgoing transducer
        /// if that one was temporary. Finally, it restarts the template model if the before-change
        /// handler asked for a restart.
        /// </summary>
        private void transducerId_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter transducerIdParam = (IParameter)sender;

            TChannels channel = GetChannel(transducerIdParam.Name);

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    if (this.templateModel != null)
                    {
                        if (this.templateModel.TemplateTypeName == "FFT")
                        {
                            // The output parameter is optional; the null check lets templates that
                            // do not define it skip the suspend step.
                            if (this.OutputParameters["SuspendYAxisUpdate"] != null)
                            {
                                this.OutputParameters["SuspendYAxisUpdate"].SetValue(true);
                            }
                        }
                    }

                    string newId = transducerIdParam.ValueString;

                    // An id that the database does not know leaves the channel's current
                    // transducer unchanged, because the method returns before
                    // SetCurrentTransducer.
                    IPersistentDataTransducer newTransducer = this.persistentData.TransducerDatabase.GetTransducerById(newId);

                    if (newTransducer == null) return;

                    // An empty string means no transducer is to be deleted once the swap is done.
                    string deleteTransducerId = "";

                    // The outgoing transducer's id is read before SetCurrentTransducer replaces
                    // it. After the swap, GetCurrentTransducer for this channel refers to the new
                    // transducer.
                    IPersistentDataTransducer currentTransducer = this.GetCurrentTransducer(channel);

                    if (currentTransducer != null)
                    {
                        if (currentTransducer.IsTemporaryTransducer) deleteTransducerId = this.GetCurrentTransducer(channel).Id;
                    }

                    // The new transducer is installed before the old temporary one is deleted, so
                    // the channel is never left without a current transducer during the deletion.
                    this.SetCurrentTransducer(channel, newTransducer);

                    if (deleteTransducerId != "")
                    {
                        // newTransducer is reused here to hold the temporary transducer being
                        // deleted, so past this point it no longer refers to the transducer just
                        // selected.
                        newTransducer = this.persistentData.TransducerDatabase.GetTransducerById(deleteTransducerId);
                        this.persistentData.TransducerDatabase.DeleteTransducer(newTransducer, this.UseProbe());
                    }

                    // templateModelNeedsRestart can only be true after ConfirmChange ran, and that
                    // required a non-null templateModel. IgnoreSetupLocked is set only for the
                    // duration of Start and cleared straight after.
                    if (this.templateModelNeedsRestart && this.templateModelRestartEnabled)
                    {
                        this.templateModel.IgnoreSetupLocked = true;
                        this.templateModel.Start();
                        this.templateModel.IgnoreSetupLocked = false;
                    }

                    if (this.templateModel != null)
                    {
                        if (this.templateModel.TemplateTypeName == "FFT")
                        {
                            if (this.OutputParameters["SuspendYAxisUpdate"] != null)
                            {
                                this.OutputParameters["SuspendYAxisUpdate"].SetValue(false);
                            }
                        }
                    }

                    break;

                default:
                    break;
            }
        }

        #endregion

        private void transducerFamilyParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter transducerFamilyParam = (IParameter)sender;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns an edited sensitivity value into a new internal calibration entry for the
        /// channel's current transducer, but only on the primary model. Nothing is recorded when
        /// the transducer has no current calibration or when the value equals the stored
        /// sensitivity.
        /// </summary>
        private void calibrationSensitivityParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter calibrationSensitivityParam = (IParameter)sender;

            TChannels channel = GetChannel(calibrationSensitivityParam.Name);

            // The channel name is appended to parameter keys below; for example "Input" plus the
            // name gives the per-channel input setup parameter.
            string currentChannel = ChannelName(channel);

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    if (this.isPrimaryModel)
                    {
                        IPersistentDataTransducer transducer = this.GetCurrentTransducer(channel);

                        IPersistentDataCalibration calibration = null;

                        if (transducer != null) calibration = transducer.CalibrationHistory.CurrentCalibration;

                        if (calibration == null) return;

                        // The comparison is exact, so only a value that differs from the stored
                        // sensitivity creates a new history entry; re-entering the same value adds
                        // nothing.
                        if (calibration.Sensitivity == calibrationSensitivityParam.ValueDouble) return;

                        // This single timestamp is passed as both the calibration time and the
                        // phase calibration time of the new entry.
                        DateTimeZone now = new DateTimeZone();

                        double value = calibrationSensitivityParam.ValueDouble;

                        // The preamp serial number is carried over from the existing calibration,
                        // not read from TransducerPreampSerialNo as the calibration-state handler
                        // does.
                        string preampSerialNo = calibration.PreampSerialNo;

                        string user = this.CurrentUser.Name;

                        IParameter inputParam = this.setupParameters["Input" + currentChannel];

                        if (inputParam == null)
                        {
                            throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the 'Input' set-up parameter", this.currentTemplate.Name));
                        }

                        InputEnum input = (InputEnum)inputParam.Value;

                        // Residual intensity indices and the acoustic phase corrections come from
                        // the channel's current system parameters. The entry is typed Internal,
                        // and both trailing strings, the calibrator serial among them, are empty.
                        transducer.CalibrationHistory.CreateCalibration(now, value, now,
                                                                        (short[]) this.systemParameters["PressureResidualIntensityIndexOctaves" + currentChannel].Value,
                                                                        (short[]) this.systemParameters["PressureResidualIntensityIndexThirdOctave" + currentChannel].Value,
                                                                        (double)this.systemParameters["AcousticPhaseCorrectionHF" + currentChannel].Value,
                                                                        (double)this.systemParameters["AcousticPhaseCorrectionLF" + currentChannel].Value,
                                                                        preampSerialNo, user, input, PersistentDataCalibrationType.Internal, "", "");

                        // update setup parameter to fire after change events

                        IParameter setupCalibrationSensitivityParam = this.setupParameters["Sensitivity" + currentChannel];

                        if (setupCalibrationSensitivityParam == null)
                        {
                            throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the 'Sensitivity' set-up parameter", this.currentTemplate.Name));
                        }

                        // The setup parameter holds a single-precision value, so the double is
                        // narrowed with Convert.ToSingle and may lose precision; the history entry
                        // above keeps the full double.
                        setupCalibrationSensitivityParam.ValueSingle = Convert.ToSingle(calibrationSensitivityParam.ValueDouble);

                        // The current calibration is refreshed only after the history entry exists
                        // and the setup parameter has been updated.
                        this.UpdateCurrentCalibration(channel);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Records the result of a calibration run when the calibration-state parameter changes.
        /// With ChannelUsed set to BothChannels, each of the two transducers gets its own entry.
        /// Otherwise only the channel chosen by ChannelUsed gets one. Only Value changes are
        /// handled, and the switch has no default, so other parts do nothing.
        /// </summary>
        private void calibrationStateParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter calibrationStateParam = (IParameter)sender;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    
                    CalibrationState newState = (CalibrationState)calibrationStateParam.Value;

                    if (ChannelUsed.BothChannels == (ChannelUsed)this.SetupParameters["ChannelUsed"].Value)
                    {
                        TChannels firstChannel = TChannels.Ch1;
                        TChannels secondChannel = TChannels.Ch2;

                        string firstChannelName = ChannelName(firstChannel);
                        string secondChannelName = ChannelName(secondChannel);

                        IPersistentDataTransducer firstTransducer = this.GetCurrentTransducer(TChannels.Ch1);

                        // In two-channel mode nothing is recorded unless both channels have a
                        // current transducer; one missing transducer means neither channel gets an
                        // entry.
                        if (firstTransducer == null) return;

                        IPersistentDataTransducer secondTransducer = this.GetCurrentTransducer(TChannels.Ch2);

                        if (secondTransducer == null) return;

                        // The two groups of states swap which timestamp is taken as "now." Success
                        // and UserReject use now as the calibration time and read the phase time
                        // from PhaseCalibrationTime. The phase states do the reverse, reading
                        // CalibrationTime. CIC states match no case here, so in two-channel mode
                        // they record nothing.
                        switch (newState)
                        {
                            case CalibrationState.Success:
                            case CalibrationState.UserReject:

                                DateTimeZone now = new DateTimeZone();

                                IParameter firstSensitivity = this.systemParameters["LastCalibrationSensitivity" + firstChannelName];
                                IParameter secondSensitivity = this.systemParameters["LastCalibrationSensitivity" + secondChannelName];

                                // Values are stored by (int) channel but read back with literal
                                // indices 0 and 1. That works only if Ch1 and Ch2 convert to 0 and
                                // 1.
                                double[] sensitivities = new double[2];

                                // Sensitivities come from the per-channel
                                // LastCalibrationSensitivity system parameters, not from the setup
                                // Sensitivity parameters used by the phase states below.
                                sensitivities[(int)firstChannel] = firstSensitivity.ValueSingle;
                                sensitivities[(int)secondChannel] = secondSensitivity.ValueSingle;

                                string[] preampSerialNo = new string[2];

                                preampSerialNo[(int)firstChannel] = this.systemParameters["TransducerPreampSerialNo" + firstChannelName].ValueString;
                                preampSerialNo[(int)secondChannel] = this.systemParameters["TransducerPreampSerialNo" + secondChannelName].ValueString;

                                string user = CurrentUser.Name;

                                IParameter firstInputParam = this.setupParameters["Input" + firstChannelName];

                                if (firstInputParam == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the Ch1 'Input' set-up parameter", this.currentTemplate.Name));
                                }

                                IParameter secondInputParam = this.setupParameters["Input" + secondChannelName];

                                if (secondInputParam == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the Ch2 'Input' set-up parameter", this.currentTemplate.Name));
                                }

                                InputEnum firstInput = (InputEnum)firstInputParam.Value;
                                InputEnum secondInput = (InputEnum)secondInputParam.Value;

                                // The calibrator is selected for the first transducer only, and
                                // its serial number is written into both channels' entries.
                                IPersistentDataCalibrator calibrator = this.persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(firstTransducer);

                                // UserReject is cast to the calibration-type value 2; Success, the
                                // only other state reaching this line, becomes 1.
                                PersistentDataCalibrationType calibrationType = (PersistentDataCalibrationType)(((CalibrationState)calibrationStateParam.Value == CalibrationState.UserReject) ? 2 : 1);

                                firstTransducer.CalibrationHistory.CreateCalibration(now, sensitivities[0],
                                                        (DateTimeZone)this.systemParameters["PhaseCalibrationTime" + firstChannelName].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexOctaves" + firstChannelName].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexThirdOctave" + firstChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionHF" + firstChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionLF" + firstChannelName].Value,
                                                        preampSerialNo[0], user, firstInput, calibrationType, calibrator.SerialNo, "");

                                secondTransducer.CalibrationHistory.CreateCalibration(now, sensitivities[1],
                                                        (DateTimeZone)this.systemParameters["PhaseCalibrationTime" + secondChannelName].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexOctaves" + secondChannelName].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexThirdOctave" + secondChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionHF" + secondChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionLF" + secondChannelName].Value,
                                                        preampSerialNo[1], user, secondInput, calibrationType, calibrator.SerialNo, "");

                                // Both channels are refreshed only after both history entries have
                                // been created.
                                this.UpdateCurrentCalibration(TChannels.Ch1);
                                this.UpdateCurrentCalibration(TChannels.Ch2);
                                break;

                            // The phase states keep the sensitivity already held in the
                            // per-channel setup Sensitivity parameters and record a new entry with
                            // the current time as the phase calibration time.
                            case CalibrationState.SuccessPhaseVerify:
                            case CalibrationState.SuccessPhaseCalib:
                            case CalibrationState.UserRejectPhase:
                                
                                DateTimeZone nowP = new DateTimeZone();

                                IParameter firstSensitivityParam = this.setupParameters["Sensitivity" + firstChannelName];
                                if (firstSensitivityParam == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the Ch1 'Sensitivity' set-up parameter", this.currentTemplate.Name));
                                }

                                IParameter secondSensitivityParam = this.setupParameters["Sensitivity" + secondChannelName];
                                if (secondSensitivityParam == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the Ch2 'Sensitivity' set-up parameter", this.currentTemplate.Name));
                                }

                                // As above, index 0 belongs to Ch1 and index 1 to Ch2.
                                double[] sensitivitiesP = new double[2];

                                sensitivitiesP[(int)firstChannel] = firstSensitivityParam.ValueSingle;
                                sensitivitiesP[(int)secondChannel] = secondSensitivityParam.ValueSingle;

                                IParameter firstInputParamP = this.setupParameters["Input" + firstChannelName];
                                if (firstInputParamP == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the Ch1 'Input' set-up parameter", this.currentTemplate.Name));
                                }

                                IParameter secondInputParamP = this.setupParameters["Input" + secondChannelName];
                                if (secondInputParamP == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the Ch2 'Input' set-up parameter", this.currentTemplate.Name));
                                }

                                InputEnum firstInputP = (InputEnum)firstInputParamP.Value;
                                InputEnum secondInputP = (InputEnum)secondInputParamP.Value;

                                IPersistentDataCalibrator calibratorP = this.persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(firstTransducer);

                                PersistentDataCalibrationType calibrationTypeP;
                                // SuccessPhaseVerify maps to PhaseVerify and SuccessPhaseCalib to
                                // PhaseCalib. The outer case admits only three states, so the
                                // default is reached only by UserRejectPhase, which becomes
                                // PhaseCheck.
                                switch ((CalibrationState)calibrationStateParam.Value)
                                {
                                    case CalibrationState.SuccessPhaseVerify:
                                        calibrationTypeP = PersistentDataCalibrationType.PhaseVerify;
                                        break;
                                    case CalibrationState.SuccessPhaseCalib:
                                        calibrationTypeP = PersistentDataCalibrationType.PhaseCalib;
                                        break;
                                    default:
                                        calibrationTypeP = PersistentDataCalibrationType.PhaseCheck;
                                        break;
                                    
                                }

                                // The argument order is calibration time, sensitivity, then phase
                                // calibration time, so nowP fills the phase slot here.
                                firstTransducer.CalibrationHistory.CreateCalibration((DateTimeZone)this.systemParameters["CalibrationTime" + firstChannelName].Value, sensitivitiesP[0], nowP,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexOctaves" + firstChannelName].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexThirdOctave" + firstChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionHF" + firstChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionLF" + firstChannelName].Value,
                                                        this.systemParameters["TransducerPreampSerialNo" + firstChannelName].ValueString, CurrentUser.Name, firstInputP, calibrationTypeP, calibratorP.SerialNo, "");

                                secondTransducer.CalibrationHistory.CreateCalibration((DateTimeZone)this.systemParameters["CalibrationTime" + secondChannelName].Value, sensitivitiesP[1], nowP,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexOctaves" + secondChannelName].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexThirdOctave" + secondChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionHF" + secondChannelName].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionLF" + secondChannelName].Value,
                                                        this.systemParameters["TransducerPreampSerialNo" + secondChannelName].ValueString, CurrentUser.Name, secondInputP, calibrationTypeP, calibratorP.SerialNo, "");

                                this.UpdateCurrentCalibration(TChannels.Ch1);
                                this.UpdateCurrentCalibration(TChannels.Ch2);

                                break;
                        }
                    }
                    else
                    {

                        // Ch1 is the fallback, so any ChannelUsed value other than Channel2
                        // records on channel 1.
                        TChannels channel = TChannels.Ch1;

                        switch ((ChannelUsed)this.SetupParameters["ChannelUsed"].Value)
                        {
                            case ChannelUsed.Channel1:
                                channel = TChannels.Ch1;
                                break;

                            case ChannelUsed.Channel2:
                                channel = TChannels.Ch2;
                                break;

                            default:
                                break;
                        }

                        string currentChannel = ChannelName(channel);

                        IPersistentDataTransducer transducer = this.GetCurrentTransducer(channel);
                        if (transducer == null) return;

                        switch (newState)
                        {
                            case CalibrationState.Success:
                            case CalibrationState.UserReject:

                                // Unlike the two-channel branch, the sensitivity is read from the
                                // LastCalibrationSensitivity parameter without a channel suffix.
                                IParameter calibrationSensitivityParam = this.systemParameters["LastCalibrationSensitivity"];

                                IParameter preampParam = null;

                                DateTimeZone now = new DateTimeZone();

                                double calibrationSensitivity = calibrationSensitivityParam.ValueSingle;

                                preampParam = this.systemParameters["TransducerPreampSerialNo" + currentChannel];

                                string preampSerialNo = preampParam.ValueString;

                                string user = CurrentUser.Name;

                                IParameter inputParam = this.setupParameters["Input" + currentChannel];

                                if (inputParam == null)
                                {
                                    throw new InvalidOperationException(String.Format("Model." + MethodInfo.GetCurrentMethod().Name + " - the template model: '{0}' must define the 'Input' set-up parameter", this.currentTemplate.Name));
                                }

                                InputEnum input = (InputEnum)inputParam.Value;

                                IPersistentDataCalibrator calibrator = this.persistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(transducer);

                                // The same mapping as in the two-channel branch: UserReject
                                // becomes 2, Success becomes 1.
                                PersistentDataCalibrationType calibrationType = (PersistentDataCalibrationType)(((CalibrationState)calibrationStateParam.Value == CalibrationState.UserReject) ? 2 : 1);

                                // As in the two-channel Success case, the calibration time is now
                                // and the phase time comes from the channel's
                                // PhaseCalibrationTime.
                                transducer.CalibrationHistory.CreateCalibration(now, calibrationSensitivity,
                                                        (DateTimeZone)this.systemParameters["PhaseCalibrationTime" + currentChannel].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexOctaves" + currentChannel].Value,
                                                        (short[])this.systemParameters["PressureResidualIntensityIndexThirdOctave" + currentChannel].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionHF" + currentChannel].Value,
                                                        (double)this.systemParameters["AcousticPhaseCorrectionLF" + currentChannel].Value,
                                                        preampSerialNo, user, input, calibrationType, calibrator.SerialNo, "");

                                this.UpdateCurrentCalibration(channel);

                                break;

                            // CIC results are stored with CreateCIC rather than as a calibration.
                            // This path needs no Input setup parameter and does not call
                            // UpdateCurrentCalibration.
                            case CalibrationState.CICSuccess:
                            case CalibrationState.CICFailed:

                                // The CIC timestamp is taken from the channel's CICTimeZone system
                                // parameter, not from a newly created DateTimeZone.
                                DateTimeZone date = (DateTimeZone)this.SystemParameters["CICTimeZone" + currentChannel].Value;

                                double reference = this.SystemParameters["CICLevel" + currentChannel].ValueDouble;
                                double backgroundBefore = this.SystemParameters["CICBackgroundLevelBefore" + currentChannel].ValueDouble;
                                double meas = this.SystemParameters["CICMeasLevel" + currentChannel].ValueDouble;
                                double gen = this.SystemParameters["CICGeneratorLevel" + currentChannel].ValueDouble;
                                double backgroundAfter = this.SystemParameters["CICBackgroundLevelAfter" + currentChannel].ValueDouble;
                                double dev = this.SystemParameters["CICDeviationFromReference" + currentChannel].ValueDouble;

                                CICStatusInformation statusInfo = (CICStatusInformation)this.SystemParameters["CICStatus" + currentChannel].Value;

                                transducer.CalibrationHistory.CreateCIC(date, reference, backgroundBefore, meas, gen, backgroundAfter, dev, statusInfo);

                                break;
                            // Any other state, in single-channel mode, records nothing in the
                            // history.
                            default:
                                break;
                        }
                    }

                    break;
            }
        }
    }
}
