/*
 * Runs the calibration of a single channel and refills the allowed values of several task and
 * function parameters. CalibrationSettings(true) saves the channel's current setup into instance
 * fields through SaveSettingsBeforeCalibration, then sets weighting, state machines, sensitivity
 * and filter for calibration. CalibrationSettings(false) checks the measured result, asks the user
 * to accept it and restores those fields through RestoreSettingsAfterCalibration. The false call
 * therefore depends on fields filled by an earlier true call on the same channel. The
 * UpdateValueDomain methods rebuild option lists, and the SetParametersFor methods copy chosen
 * project setup parameters into the model between the change hooks.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// With storeCurrentSettings true this prepares the channel for calibration. With false it
        /// checks the result, asks the user, and puts back the settings saved on entry. Every path
        /// throws before any state changes when the channel, input or transducer cannot be
        /// resolved.
        /// </summary>
        protected virtual void CalibrationSettings(bool storeCurrentSettings)
        {
            IPersistentDataTransducerDatabase transducerDatabase = model.PersistentData.TransducerDatabase;

            IPersistentDataTransducer _transducer = null;

            // Only Channel1 and Channel2 map to a hardware channel. BothChannels throws. Any other
            // value leaves channel at the enum's default value.
            Hardware.TChannels channel = new Hardware.TChannels();
            switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    channel = Hardware.TChannels.Ch1;
                    break;
                case ChannelUsed.Channel2:
                    channel = Hardware.TChannels.Ch2;
                    break;
                case ChannelUsed.BothChannels:
                    throw new NotSupportedException();
            }

            // The channel symbol is appended to parameter keys such as "Input", "Sensitivity" and
            // "CalibrationSensitivity" to select that channel's copy of each parameter.
            string symbolChannel = Model.ChannelName(channel);

            // Only the top and rear sockets are accepted. Any other input value throws before a
            // transducer is looked up.
            Hardware.InputEnum inputEnum = (Hardware.InputEnum)model.SetupParameters["Input" + symbolChannel].Value;
            switch (inputEnum)
            {
                case Hardware.InputEnum.TopSocket:
                    _transducer = transducerDatabase.GetTopSocketTransducer(channel, false);
                    break;

                case Hardware.InputEnum.RearSocket:
                    _transducer = transducerDatabase.GetRearSocketTransducer(channel, false);
                    break;

                default:
                    throw new InvalidOperationException(String.Format("MeasurementMachineSLM.CalibrationSettings - unknown 'Input' value: {0}", inputEnum.ToString()));
            }

            // An empty socket makes the lookup return null. The method stops here so later code
            // can read the transducer's history and calibrator without null checks.
            if (_transducer == null)
            {
                throw new InvalidOperationException(String.Format("MeasurementMachineSLM.CalibrationSettings - no transducer on input: '{0}'", inputEnum.ToString()));
            }

            IPersistentDataCalibrationHistory calibrationHistory = _transducer.CalibrationHistory;
            // The calibrator chosen for this transducer supplies the reference level and type that
            // decide the calibration mode below.
            IPersistentDataCalibrator dataCalibrator = model.PersistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(_transducer);

            // Store the microphone settings before the transducer is calibrated
            if (storeCurrentSettings)
            {
                // The snapshot is taken first, while the values are still untouched. It also
                // switches sound recording off.
                SaveSettingsBeforeCalibration(channel);

                // The automatic path needs both the top socket and this calibrator type. Any other
                // combination uses the manual path in the else branch.
                if (inputEnum == Hardware.InputEnum.TopSocket && dataCalibrator.CalibratorType == PersistentDataCalibratorType.Type4231)
                {
                    calibration.FrequencyWeight = FreqWeight.Z;
                    model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;

                    calibration.AutomaticCalibration = true;

                    // For a free-field microphone the expected level is 0.15 dB below the
                    // calibrator's reference. For example, a reference of 94.00 gives 93.85. Other
                    // transducers use the reference level unchanged.
                    if (_transducer is IPersistentDataMicrophoneTransducer && ((IPersistentDataMicrophoneTransducer)_transducer).IsFreeField)
                    {
                        calibration.CalibratorLevel = dataCalibrator.ReferenceLevel - 0.15;
                    }
                    else
                    {
                        calibration.CalibratorLevel = dataCalibrator.ReferenceLevel;
                    }
                }
                else
                {
                    // Microphones calibrate with Z weighting and other families with A weighting.
                    // The broadband setting becomes ZZ in both cases.
                    if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                    {
                        calibration.FrequencyWeight = FreqWeight.Z;
                        model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
                    }
                    else
                    {
                        calibration.FrequencyWeight = FreqWeight.A;
                        model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
                    }

                    calibration.AutomaticCalibration = false;

                    switch (model.GetCurrentTransducer(channel).Family)
                    {
                        case Hardware.FamilyEnum.Microphone:
                            calibration.CalibratorLevel = dataCalibrator.ReferenceLevel;
                            break;
                        default:
                            // Non-microphone calibrators give their reference as an acceleration,
                            // so it is converted into the dB value the calibration compares
                            // against.
                            calibration.CalibratorLevel = vibrationUnitConversionScaled.GetdBValueFromAcc(dataCalibrator.ReferenceLevel);
                            break;
                    }
                }

                // From here on the channel measures with a preset time, runs only the Leq state
                // machine, and starts from the transducer's nominal sensitivity.
                frontend.Settings.PresetTimeMode = Hardware.TOnOff.EOn;

                stateMachine.UseImpulseStateMachine = false;
                stateMachine.UseLeqStateMachine = true;

                model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = (float)model.GetCurrentTransducer(channel).NominalSensitivity;

                // Hardware settings are equal for the transducers using microphone and accelerometers.
                switch (model.GetCurrentTransducer(channel).Family)
                {
                    // The dB constant depends on the family: 93.98 for microphones and 120 for all
                    // others. For example, a nominal sensitivity of 0.05 gives 93.98 -
                    // 20*log10(0.05) = 93.98 + 26.02 = 120.00 dB.
                    case Hardware.FamilyEnum.Microphone:
                        frontend.Settings.SetMicrophoneType(channel, MicrophoneType.Unknown);
                        calibration.CurrentSensitivity = 93.98 - 20 * Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity);
                        break;

                    default:
                        // Only accelerometers get an Unknown frontend type here. Families other
                        // than microphone and accelerometer keep their frontend type and only have
                        // their sensitivity computed.
                        if (Hardware.FamilyEnum.Accelerometer == model.GetCurrentTransducer(channel).Family)
                        {
                            frontend.Settings.SetAccelerometerType(channel, AccelerometerType.Unknown);
                        }
                        // Example: a nominal sensitivity of 0.01 gives 120 - 20*log10(0.01) = 120
                        // + 40 = 160 dB.
                        calibration.CurrentSensitivity = 120 - 20 * Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity);
                        break;
                }

                // The high-pass filter is set to DC for the calibration. Its previous setting was
                // saved above and is restored on exit.
                frontend.Settings.SetHighPassFilter(channel, Hardware.THpfFrequency.DC);
                calibration.CurrentCalibrationState = CalibrationState.InternalCalibration;
            }

            else
            {
                // Each rejection path clears this flag so the accept-or-reject question is
                // skipped. Settings are still restored at the end.
                bool store = true;


                // Any state other than measured or out of range reaching this branch means the user left
                // mid-calibration. The old sensitivity is put back and no result is offered.
                if (calibration.CurrentCalibrationState != CalibrationState.MeasurementDone &&
                   calibration.CurrentCalibrationState != CalibrationState.LevelStableOutOfRange)
                {

                    // Init is cleared only for the Stop transition and then set back, so the
                    // transition always runs with Init false whatever its earlier value was.
                    bool init = Init;
                    Init = false;
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Stop);
                    Init = init;

                    store = false;

                    // An aborted calibration restores the old sensitivity in both the system
                    // parameter and the channel's setup parameter.
                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = oldSensitivityParameter;
                    model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = oldSensitivityParameter;

                    calibration.CalibrationSuccess = false;
                    calibration.CurrentCalibrationState = CalibrationState.Failed;
                }
                else if (calibration.CurrentCalibrationState == CalibrationState.LevelStableOutOfRange)
                {
                    // The level was stable but outside the accepted range. The old channel
                    // sensitivity is restored and the user gets an error message made of the
                    // failed-state text plus the out-of-range warning.
                    model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = oldSensitivityParameter;

                    calibration.CalibrationSuccess = false;
                    calibration.CurrentCalibrationState = CalibrationState.Failed;
                    store = false;

                    string q = model.Localization.GetString("CalibrationState.Enum.Failed");
                    q += ".\r\n";
                    q += model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");
                    model.QueryUser(q, PopUpButtons.Ok, PopUpSeverity.Error);
                    
                    bool init = Init;
                    Init = false;
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Stop);
                    Init = init;
                }
                else if (calibrationHistory.InitialCalibration != null && inputEnum == Hardware.InputEnum.TopSocket &&
                                calibrationHistory.InitialCalibration.Input == Application.InputEnum.TopSocket &&
                                model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    // This drift check runs only when the current and initial calibrations both
                    // used the top socket with a microphone. The initial sensitivity is converted
                    // to dB with the same 93.98 formula as the live value.
                    double dBSensInit = calibrationHistory.InitialCalibration.Sensitivity;
                    dBSensInit = (93.98 - 20 * Math.Log10(dBSensInit));

                    // The result must stay within 1.5 dB of the initial calibration. Example: an
                    // initial value of 0.05 gives 120.00 dB, so results from 118.5 to 121.5 pass.
                    // Both bounds are strict, so exactly 1.5 dB away still passes.
                    if (calibration.CalculatedSensitivity > dBSensInit + 1.5 || calibration.CalculatedSensitivity < dBSensInit - 1.5)
                    {
                        model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = oldSensitivityParameter;

                        calibration.CalibrationSuccess = false;
                        calibration.CurrentCalibrationState = CalibrationState.Failed;
                        store = false;

                        string q = model.Localization.GetString("CalibrationState.Enum.Failed");
                        q += ".\r\n";
                        q += model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");
                        model.QueryUser(q, PopUpButtons.Ok, PopUpSeverity.Error);
                        
                        bool init = Init;
                        Init = false;
                        stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Stop);
                        Init = init;
                    }
                }

                if (store) // Detect if the calibration is successful
                {
                    // A unit is appended to a number only when the parameter has an output unit
                    // with text. Otherwise an empty suffix is used.
                    IParameter calibrationDeviationLevelFromInit = model.SystemParameters["CalibrationDeviationFromInitial" + symbolChannel];
                    string unitDeviationStr = ((calibrationDeviationLevelFromInit.UnitOutput != null) && (calibrationDeviationLevelFromInit.UnitOutput.UnitText != null)) ? " " + calibrationDeviationLevelFromInit.UnitOutput.UnitText : "";

                    IParameter calibrationNewSensitivity = model.SystemParameters["CalibrationSensitivity" + symbolChannel];
                    string unitNewSensitivityStr = ((calibrationNewSensitivity.UnitOutput != null) && (calibrationNewSensitivity.UnitOutput.UnitText != null)) ? " " + calibrationNewSensitivity.UnitOutput.UnitText : "";

                    string question = "";
                    // This temporary parameter is used only to format the new sensitivity. It
                    // takes its unit and output unit from the channel's CalibrationSensitivity
                    // parameter.
                    IParameter sensitivityParameter = ParameterFactory.CreateScalarParameter("Sensitivity", ParameterDataType.Single);
                    sensitivityParameter.Unit = calibrationNewSensitivity.Unit;
                    sensitivityParameter.UnitOutput = calibrationNewSensitivity.UnitOutput;

                    float sensitivity = 0f;
                    if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                    {
                        // This reverses the dB formula used on entry. Example: 120.00 dB gives
                        // 10^((93.98-120)/20) = 10^(-1.301), about 0.05. The non-microphone branch
                        // uses 120 as the constant instead.
                        sensitivity = (float)Math.Pow(10, (93.98 - calibration.CalculatedSensitivity) / 20);
                    }
                    else
                    {
                        // db to V/g
                        sensitivity = (float)Math.Pow(10, (120 - calibration.CalculatedSensitivity) / 20);
                    }
                    sensitivityParameter.SetValue(sensitivity);

                    // The new sensitivity is formatted with invariant culture and two decimals.
                    // The deviation below uses the current-thread culture from the platform
                    // utility.
                    question = string.Format(System.Globalization.CultureInfo.InvariantCulture, model.Localization.GetString("GUI.Calibration.NewSensitivity"), sensitivityParameter.Text("f2")) + unitNewSensitivityStr + "\r\n";
                    double deviation = 0;

                    // The deviation in dB compares the new sensitivity with the one saved on
                    // entry. Example: 0.05 against 0.045 gives 20*log10(1.111), about 0.92 dB.
                    deviation = 20 * Math.Log10(sensitivity / oldSensitivityParameter);
                    question = question + string.Format(PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture, model.Localization.GetString("GUI.Calibration.Deviation"), deviation) + unitDeviationStr + "\r\n\r\n";
                    question = question + model.Localization.GetString("GUI.Calibration.AcceptCalibration");
                    // The new value is written to both parameters before the question is shown, so
                    // LastCalibrationSensitivity holds it whatever the user answers.
                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = sensitivity;
                    model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = sensitivity;
                    PopUpAnswer answer = model.QueryUser(question, PopUpButtons.YesAndNo, PopUpSeverity.Information);

                    // The measurement is stopped after the user answers and before the answer is
                    // applied.
                    bool init = Init;
                    Init = false;
                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Stop);
                    Init = init;

                    // Yes keeps the new sensitivity and marks the calibration a success. No puts
                    // back the sensitivity saved on entry and records the rejection as UserReject.
                    if (answer == PopUpAnswer.Yes)
                    {
                        model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = sensitivity;
                        calibration.CalibrationSuccess = true;
                        calibration.CurrentCalibrationState = CalibrationState.Success;
                    }
                    else
                    {
                        model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle = oldSensitivityParameter;
                        calibration.CalibrationSuccess = false;
                        calibration.CurrentCalibrationState = CalibrationState.UserReject;
                    }
                }

                // Runs after every path in this branch that does not throw: success, rejection,
                // abort or failure. It undoes the changes made when the calibration started.
                RestoreSettingsAfterCalibration(channel);
            }
        }

        /// <summary>
        /// Saves the setup that calibration will change into instance fields, which
        /// RestoreSettingsAfterCalibration later reads back. It must run before any of those values
        /// are modified.
        /// </summary>
        protected virtual void SaveSettingsBeforeCalibration(Hardware.TChannels channel)
        {
            string symbolChannel = Model.ChannelName(channel);

            oldBroadBandFreqWeightParameter = (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;
            oldStopModeParameter = frontend.Settings.PresetTimeMode;
            oldUseLeqStateMachine = stateMachine.UseLeqStateMachine;
            oldUseImpulseStateMachine = stateMachine.UseImpulseStateMachine;
            // Only the accelerometer and microphone families save a frontend type. The other
            // families leave the saved type fields as they were.
            switch (model.GetCurrentTransducer(channel).Family)
            {
                case Hardware.FamilyEnum.Accelerometer:
                    oldAcceleromterType = frontend.Settings.GetAccelerometerType(channel);
                    break;
                case Hardware.FamilyEnum.Microphone:
                    oldMicrophoneType = frontend.Settings.GetMicrophoneType(channel);
                    break;
                case Hardware.FamilyEnum.Unknown:
                    break;
            }
            oldHighPassFilter = frontend.Settings.GetHighPassFilter(channel);
            oldSensitivityParameter = model.SetupParameters["Sensitivity" + symbolChannel].ValueSingle;
            oldSoundRecordingMode = (SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value;
            // Sound recording is switched off only after its current mode has been saved, so the
            // restore can turn it back on.
            model.SetupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;
        }

        /// <summary>
        /// Writes back the fields saved by SaveSettingsBeforeCalibration. The transducer family is
        /// read again here, so the type that is restored follows the channel's family at restore
        /// time.
        /// </summary>
        protected virtual void RestoreSettingsAfterCalibration(Hardware.TChannels channel)
        {
            model.SetupParameters["BroadBandFreqWeight"].Value = oldBroadBandFreqWeightParameter;
            frontend.Settings.PresetTimeMode = oldStopModeParameter;
            stateMachine.UseLeqStateMachine = oldUseLeqStateMachine;
            stateMachine.UseImpulseStateMachine = oldUseImpulseStateMachine;
            switch (model.GetCurrentTransducer(channel).Family)
            {
                case Hardware.FamilyEnum.Accelerometer:
                    frontend.Settings.SetAccelerometerType(channel, oldAcceleromterType);
                    break;
                case Hardware.FamilyEnum.Microphone:
                    frontend.Settings.SetMicrophoneType(channel, oldMicrophoneType);
                    break;
                case Hardware.FamilyEnum.Unknown:
                    break;
            }
            frontend.Settings.SetHighPassFilter(channel, oldHighPassFilter);
            model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;
        }

        /// <summary>
        /// Rebuilds two option lists for the current standard and task. First the reduction formula
        /// list, set to the default formula. Then the reference-curve list, which keeps the
        /// previous choice when it has one.
        /// </summary>
        protected void UpdateValueDomainResultSpectrum()
        {
            ValueDomainListRecord record = null;
            // Fills the formulars and defaultFormular fields. defaultFormular is used below as an
            // index into formulars, so it must lie inside that array.
            baCalculation.GetReductionFormulars(currentStandard, currentTask, out this.formulars, out this.defaultFormular);

            Int32 formularsCount = formulars.Length;

            IParameter reductionFormulatsParameter = this.setupParameters["SelectedReductionParameter"];
            reductionFormulatsParameter.ValueDomain.List.Clear();

            for (Int32 index = 0; index < formularsCount; index++)
            {
                record = new ValueDomainListRecord();
                record.Value = (Int32)this.formulars[index];
                record.Text = model.Localization.GetString("BAFormulars." + this.formulars[index].ToString());
                reductionFormulatsParameter.ValueDomain.List.Add(record);
            }
            // Set default formula.
            reductionFormulatsParameter.Value = (Int32)this.formulars[this.defaultFormular];
            // The formula value is set before this call, so the change notice covers the new
            // default.
            this.SetupParameterChanged(true);

            IParameter refCurveReductionParameter = this.setupParameters["SelectedRefCurveReductionSpectrum"];
            // The current choice is read before the list is cleared so it can be selected again
            // after the list is rebuilt.
            String currentRefCurveReduction = refCurveReductionParameter.ValueString;
            refCurveReductionParameter.ValueDomain.List.Clear();

            bool refCurve = false;
            // The ref argument receives whether the current standard defines a reference curve.
            // That decides whether three options or only "None" are offered.
            this.baCalculation.hasRefCurve(this.currentStandard, ref refCurve);

            if (refCurve)
            {
                record = new ValueDomainListRecord();
                record.Text = model.Localization.GetString("BARefCurve.RefCurve");
                record.Value = "RefCurve";
                refCurveReductionParameter.ValueDomain.List.Add(record);

                record = new ValueDomainListRecord();
                record.Text = model.Localization.GetString("BARefCurve.DeviationRefCurveReduction");
                record.Value = "DeviationRefCurveReduction";
                refCurveReductionParameter.ValueDomain.List.Add(record);

                record = new ValueDomainListRecord();
                record.Text = model.Localization.GetString("BARefCurve.None");
                record.Value = "None";
                refCurveReductionParameter.ValueDomain.List.Add(record);

                // Set the current RefCurveReduction if any 
                if (currentRefCurveReduction != "")
                {
                    refCurveReductionParameter.Value = currentRefCurveReduction;
                }
                else // if not apply the none reduction
                {
                    refCurveReductionParameter.Value = "None";
                }
            }
            else
            {
                record = new ValueDomainListRecord();
                record.Text = model.Localization.GetString("BARefCurve.None");
                record.Value = "None";
                refCurveReductionParameter.ValueDomain.List.Add(record);

                // Without a reference curve only "None" is possible, so any earlier choice is
                // replaced.
                refCurveReductionParameter.Value = "None";
            }
        }

        /// <summary>
        /// Rebuilds the function options for the current task and returns the function that ends up
        /// selected. Airborne and Facade offer L1 and L2, Impact offers only L2, and every task
        /// also gets B2 and T2.
        /// </summary>
        protected virtual Calculations.BACalculation.SuppFunc UpdateValueDomainBAFunction()
        {
            ValueDomainListRecord record = null;

            IParameter baFunctionParameter = this.setupParameters["BAFunction"];
            // The selection is read before the list is cleared, so it can be adjusted and written
            // back afterwards.
            Calculations.BACalculation.SuppFunc baFucntion = (Calculations.BACalculation.SuppFunc)baFunctionParameter.Value;
            baFunctionParameter.ValueDomain.List.Clear();

            switch (this.currentTask)
            {
                case Calculations.BACalculation.SuppTask.Airborne:
                case Calculations.BACalculation.SuppTask.Facade:
                    record = new ValueDomainListRecord();
                    record.Text = model.Localization.GetString("BAFunction.Enum." + Calculations.BACalculation.SuppFunc.L1.ToString());
                    record.Value = Calculations.BACalculation.SuppFunc.L1;
                    baFunctionParameter.ValueDomain.List.Add(record);
                    record = new ValueDomainListRecord();
                    record.Text = model.Localization.GetString("BAFunction.Enum." + Calculations.BACalculation.SuppFunc.L2.ToString());
                    record.Value = Calculations.BACalculation.SuppFunc.L2;
                    baFunctionParameter.ValueDomain.List.Add(record);
                    break;

                case Calculations.BACalculation.SuppTask.Impact:
                    record = new ValueDomainListRecord();
                    record.Text = model.Localization.GetString("BAFunction.Enum." + Calculations.BACalculation.SuppFunc.L2.ToString());
                    record.Value = Calculations.BACalculation.SuppFunc.L2;
                    baFunctionParameter.ValueDomain.List.Add(record);
                    // Impact has no L1 option, so an L1 selection becomes L2. Example: task Impact
                    // with L1 selected returns L2 and writes L2 to the parameter.
                    if (baFucntion == Calculations.BACalculation.SuppFunc.L1)
                    {
                        baFucntion = Calculations.BACalculation.SuppFunc.L2;
                    }
                    break;
            }

            // B2 and T2 are added after the switch for every task, including tasks the switch does
            // not list.
            record = new ValueDomainListRecord();
            record.Text = model.Localization.GetString("BAFunction.Enum." + Calculations.BACalculation.SuppFunc.B2.ToString());
            record.Value = Calculations.BACalculation.SuppFunc.B2;
            baFunctionParameter.ValueDomain.List.Add(record);
            record = new ValueDomainListRecord();
            record.Text = model.Localization.GetString("BAFunction.Enum." + Calculations.BACalculation.SuppFunc.T2.ToString());
            record.Value = Calculations.BACalculation.SuppFunc.T2;
            baFunctionParameter.ValueDomain.List.Add(record);

            // The parameter is written only when the value actually changed, so an unchanged
            // selection does not set it again.
            if (baFucntion != (Calculations.BACalculation.SuppFunc)baFunctionParameter.Value)
            {
                baFunctionParameter.Value = baFucntion;
            }

            return baFucntion;
        }
        /// <summary>
        /// Refills the task list with Airborne, Impact and Facade, in that order. The selection is
        /// then set from the currentTask field, not from the value the parameter held.
        /// </summary>
        protected void UpdateValueDomainBATask()
        {
            ValueDomainListRecord record = null;

            IParameter baTaskParameter = this.setupParameters["BATask"];
            Calculations.BACalculation.SuppTask baTask = (Calculations.BACalculation.SuppTask)baTaskParameter.Value;
            baTaskParameter.ValueDomain.List.Clear();

            record = new ValueDomainListRecord();
            record.Text = model.Localization.GetString("BATask.Enum." + Calculations.BACalculation.SuppTask.Airborne.ToString());
            record.Value = Calculations.BACalculation.SuppTask.Airborne;
            baTaskParameter.ValueDomain.List.Add(record);
            record = new ValueDomainListRecord();
            record.Text = model.Localization.GetString("BATask.Enum." + Calculations.BACalculation.SuppTask.Impact.ToString());
            record.Value = Calculations.BACalculation.SuppTask.Impact;
            baTaskParameter.ValueDomain.List.Add(record);
            record = new ValueDomainListRecord();
            record.Text = model.Localization.GetString("BATask.Enum." + Calculations.BACalculation.SuppTask.Facade.ToString());
            record.Value = Calculations.BACalculation.SuppTask.Facade;
            baTaskParameter.ValueDomain.List.Add(record);

            baTaskParameter.Value = this.currentTask;

        }

        /// <summary>
        /// Tells whether a function's measurement is planned. The level functions L1, L2 and
        /// L1andL2 share the level flag, T2 uses the reverberation flag, and B2 or any unlisted
        /// function gives false.
        /// </summary>
        internal bool Planned(Calculations.BACalculation.SuppFunc function)
        {
            bool isPlanned = false;
            switch (function)
            {
                case Calculations.BACalculation.SuppFunc.L1:
                case Calculations.BACalculation.SuppFunc.L2:
                case Calculations.BACalculation.SuppFunc.L1andL2:
                    isPlanned = model.SetupParameters["LevelPlannedMeas"].ValueBoolean;
                    break;
                case Calculations.BACalculation.SuppFunc.B2:
                    isPlanned = false;
                    break;
                case Calculations.BACalculation.SuppFunc.T2:
                    isPlanned = model.SetupParameters["ReverbPlannedMeas"].ValueBoolean;
                    break;
            }

            return isPlanned;
        }
        /// <summary>
        /// The SetParametersFor methods share one pattern: ActionsBeforeChange and Enter, then the
        /// copy with Init set to true, then Init restored, Leave and ActionsAfterChange in reverse
        /// order. This variant copies the frequency range, the level measurement plan and the
        /// generator settings.
        /// </summary>
        internal void SetParametersForL1AndNoDataInOtherFunctions(ParameterCollection projectSetupParameters)
        {
            ActionsBeforeChange();
            this.Enter();

            Boolean origInit = this.Init;
            this.Init = true;

            // The frequency band settings are copied only in this variant and the B2 variant with
            // no other data. The other variants leave them unchanged.
            model.SetupParameters["CPBBandwidth"].Value = projectSetupParameters["CPBBandwidth"].Value;
            model.SetupParameters["LowerFrequency"].Value = projectSetupParameters["LowerFrequency"].Value;
            model.SetupParameters["HigherFrequency"].Value = projectSetupParameters["HigherFrequency"].Value;

            model.SetupParameters["LevelPlannedMeas"].Value = projectSetupParameters["LevelPlannedMeas"].Value;
            model.SetupParameters["NoOfLevelSources"].ValueInt32 = projectSetupParameters["NoOfLevelSources"].ValueInt32;
            model.SetupParameters["NoOfL1PerSource"].ValueInt32 = projectSetupParameters["NoOfL1PerSource"].ValueInt32;
            model.SetupParameters["LevelMeasFlow"].Value = projectSetupParameters["LevelMeasFlow"].Value;
            model.SetupParameters["LevelAutoSave"].Value = projectSetupParameters["LevelAutoSave"].Value;
            model.SetupParameters["PresetTimespan"].Value = projectSetupParameters["PresetTimespan"].Value;

            model.SetupParameters["GeneratorTypeBAL"].Value = projectSetupParameters["GeneratorTypeBAL"].Value;
            model.SetupParameters["NoiseTypeBAL"].Value = projectSetupParameters["NoiseTypeBAL"].Value;
            model.SetupParameters["NoiseLevelBAL"].Value = projectSetupParameters["NoiseLevelBAL"].Value;
            model.SetupParameters["SoundSourceEqualizationTypeBAL"].Value = projectSetupParameters["SoundSourceEqualizationTypeBAL"].Value;
            model.SetupParameters["BuildUpTimeBAL"].Value = projectSetupParameters["BuildUpTimeBAL"].Value;
            model.SetupParameters["EscapeTimeBAL"].Value = projectSetupParameters["EscapeTimeBAL"].Value;

            this.Init = origInit;
            this.Leave();
            this.ActionsAfterChange();
        }

        /// <summary>
        /// Same copy as the variant with no data in other functions, but without the bandwidth and
        /// frequency limits. Those limits stay as they are.
        /// </summary>
        internal void SetParametersForL1AndDataInB2OrT2(ParameterCollection projectSetupParameters)
        {
            ActionsBeforeChange();
            this.Enter();

            Boolean origInit = this.Init;
            this.Init = true;


            model.SetupParameters["LevelPlannedMeas"].Value = projectSetupParameters["LevelPlannedMeas"].Value;
            model.SetupParameters["NoOfLevelSources"].ValueInt32 = projectSetupParameters["NoOfLevelSources"].ValueInt32;
            model.SetupParameters["NoOfL1PerSource"].ValueInt32 = projectSetupParameters["NoOfL1PerSource"].ValueInt32;
            model.SetupParameters["LevelMeasFlow"].Value = projectSetupParameters["LevelMeasFlow"].Value;
            model.SetupParameters["LevelAutoSave"].Value = projectSetupParameters["LevelAutoSave"].Value;
            model.SetupParameters["PresetTimespan"].Value = projectSetupParameters["PresetTimespan"].Value;

            model.SetupParameters["GeneratorTypeBAL"].Value = projectSetupParameters["GeneratorTypeBAL"].Value;
            model.SetupParameters["NoiseTypeBAL"].Value = projectSetupParameters["NoiseTypeBAL"].Value;
            model.SetupParameters["NoiseLevelBAL"].Value = projectSetupParameters["NoiseLevelBAL"].Value;
            model.SetupParameters["SoundSourceEqualizationTypeBAL"].Value = projectSetupParameters["SoundSourceEqualizationTypeBAL"].Value;
            model.SetupParameters["BuildUpTimeBAL"].Value = projectSetupParameters["BuildUpTimeBAL"].Value;
            model.SetupParameters["EscapeTimeBAL"].Value = projectSetupParameters["EscapeTimeBAL"].Value;

            this.Init = origInit;
            this.Leave();
            this.ActionsAfterChange();

        }

        /// <summary>
        /// Copies only the L1 count per source, measurement flow, auto-save and preset timespan.
        /// The plan flag, source count and generator settings stay unchanged.
        /// </summary>
        internal void SetParametersForL1AndDataInL2(ParameterCollection projectSetupParameters)
        {
            ActionsBeforeChange();
            this.Enter();

            Boolean origInit = this.Init;
            this.Init = true;

            model.SetupParameters["NoOfL1PerSource"].ValueInt32 = projectSetupParameters["NoOfL1PerSource"].ValueInt32;
            model.SetupParameters["LevelMeasFlow"].Value = projectSetupParameters["LevelMeasFlow"].Value;
            model.SetupParameters["LevelAutoSave"].Value = projectSetupParameters["LevelAutoSave"].Value;
            model.SetupParameters["PresetTimespan"].Value = projectSetupParameters["PresetTimespan"].Value;

            this.Init = origInit;
            this.Leave();
            this.ActionsAfterChange();

        }

        /// <summary>
        /// Copies only bandwidth and frequency limits, using the same change bracket and Init
        /// handling as the L1 variants.
        /// </summary>
        internal void SetParametersForB2AndNoDataInOtherFunctions(ParameterCollection projectSetupParameters)
        {

            ActionsBeforeChange();
            this.Enter();

            Boolean origInit = this.Init;
            this.Init = true;

            model.SetupParameters["CPBBandwidth"].Value = projectSetupParameters["CPBBandwidth"].Value;
            model.SetupParameters["LowerFrequency"].Value = projectSetupParameters["LowerFrequency"].Value;
            model.SetupParameters["HigherFrequency"].Value = projectSetupParameters["HigherFrequency"].Value;

            this.Init = origInit;
            this.Leave();
            this.ActionsAfterChange();
        }

        /// <summary>
        /// Has an empty body, so calling it changes no parameters and does not run the change
        /// hooks.
        /// </summary>
        internal void SetParametersForB2AndDataInL1orL2orT2(ParameterCollection projectSetupParameters)
        {
            // at this point no constraint on T2 are forced on B2 so we do nothing:

        }
    }
}
