/*
 * Sets up and tears down real-time calibration for the reverberation time measurement, and
 * supplies a no-hardware variant of the same machine. CalibrationSettings(true) saves the current
 * frequency weighting, preset time mode, sensitivity, transducer type, high-pass filter and
 * recording mode into instance fields, then configures the calibration object and the frontend for
 * the selected input. CalibrationSettings(false) judges the calibration state, warns or asks the
 * user, stops the state machine and puts all the saved settings back. The true call must come
 * first, because the false call reads the fields it filled. NoMeasurementMachineReverberationTime
 * overrides the state machine callbacks with empty bodies and returns fixed values, so the model
 * can run without a frontend.
 */
using System;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Provides the central part of the model handling the actual measurement.
    /// </summary>
    public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
    {
        #region Private/protected methods

        /// <summary>
        /// Prepares for and finishes real time calibration.
        /// </summary>
        /// <param name="storeCurrentSettings">Specify whether calibration is being started or finished.</param>
        protected virtual void CalibrationSettings(bool storeCurrentSettings)
        {
            // Only the two single channels map to a TChannels value; BothChannels throws, and any
            // other value leaves the channel at its default.
            PRIROLOR.BasicEnv.Hardware.TChannels channel = new PRIROLOR.BasicEnv.Hardware.TChannels();
            switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    channel = TChannels.Ch1;
                    break;
                case ChannelUsed.Channel2:
                    channel = TChannels.Ch2;
                    break;
                case ChannelUsed.BothChannels:
                    throw new NotImplementedException();
            }
            // The channel name becomes a suffix in parameter keys such as "Input" + ch and
            // "Sensitivity" + ch, so every later lookup depends on it.
            string ch = Model.ChannelName(channel);
            IPersistentDataTransducerDatabase transducerDatabase = model.PersistentData.TransducerDatabase;
            IPersistentDataTransducer transducer = null;
            InputEnum input = (InputEnum)model.SetupParameters["Input" + ch].Value;
            // The input choice picks which socket's transducer is calibrated; any input other than
            // TopSocket or Direct throws before any setting is changed.
            switch (input)
            {
                case InputEnum.TopSocket:
                    transducer = transducerDatabase.GetTopSocketTransducer(channel, false);
                    break;
                case InputEnum.Direct:
                    transducer = transducerDatabase.GetRearSocketTransducer(channel, false);
                    break;
                default:
                    throw new InvalidOperationException(string.Format("MeasurementMachineReverberationTime.CalibrationSettings - unknown 'Input' value: {0}", input.ToString()));
            }
            // Failing here also comes before anything is saved or altered, so the setup stays as
            // it was.
            if (transducer == null)
            {
                throw new InvalidOperationException(string.Format("MeasurementMachineReverberationTime.CalibrationSettings - no transducer on input: '{0}'", input.ToString()));
            }

            IPersistentDataCalibrationHistory calibrationHistory = transducer.CalibrationHistory;
            // The calibrator supplies both the CalibratorType that selects automatic calibration
            // and the ReferenceLevel used in every branch below.
            IPersistentDataCalibrator calibrator = transducerDatabase.CalibrationSetup.SelectedCalibrator(transducer);

            if (storeCurrentSettings)
            {
                // These old* fields are the only record of the user's settings; the restore branch
                // writes them back, so they must be filled before anything below overwrites them.
                this.oldBroadBandFreqWeightParameter = (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;
                this.oldStopModeParameter = frontend.Settings.PresetTimeMode;
                this.oldSensitivityParameter = model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle;

                // Only the accelerometer or microphone type is saved, matching the family switch
                // in the restore branch; other families save and restore no type.
                PRIROLOR.BasicEnv.Hardware.FamilyEnum family = model.GetCurrentTransducer(channel).Family;
                switch (family)
                {
                    case Hardware.FamilyEnum.Accelerometer:
                        this.oldAccelerometerType = frontend.Settings.GetAccelerometerType(channel);
                        break;
                    case Hardware.FamilyEnum.Microphone:
                        this.oldMicrophoneType = frontend.Settings.GetMicrophoneType(channel);
                        break;
                    default:
                        break;
                }
                this.oldHighPassFilter = frontend.Settings.GetHighPassFilter(channel);
                this.oldSoundRecordingMode = (SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value;
                // Sound recording is switched off for the length of the calibration and put back
                // from oldSoundRecordingMode at the end.
                model.SetupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;

                // Automatic calibration is used only on the top socket with a Type4231
                // calibrator. Other microphones use linear weighting with manual calibration.
                // Remaining transducers use A-weighting, with the reference level converted from
                // acceleration to dB.
                if (input == InputEnum.TopSocket && calibrator.CalibratorType == PersistentDataCalibratorType.Type4231)
                {
                    calibration.FrequencyWeight = FreqWeight.Z;
                    model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
                    calibration.AutomaticCalibration = true;
                    if (transducer is IPersistentDataMicrophoneTransducer && ((IPersistentDataMicrophoneTransducer)transducer).IsFreeField)
                    {
                        calibration.CalibratorLevel = calibrator.ReferenceLevel - 0.15; // Compensate for GRAS 42AP 1/2" condensor mic not calibrating correctly, even when tuned
                    }
                    else
                    {
                        calibration.CalibratorLevel = calibrator.ReferenceLevel;
                    }
                }
                else if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    calibration.FrequencyWeight = FreqWeight.Z;
                    model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
                    calibration.AutomaticCalibration = false;
                    calibration.CalibratorLevel = calibrator.ReferenceLevel;
                }
                else // dB or g
                {
                    calibration.FrequencyWeight = FreqWeight.A;
                    model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.AC;
                    calibration.AutomaticCalibration = false;
                    // Here the calibrator's reference level is passed through
                    // vibrationUnitConversionScaled, so CalibratorLevel is in dB like the other
                    // branches.
                    calibration.CalibratorLevel = vibrationUnitConversionScaled.GetdBValueFromAcc(calibrator.ReferenceLevel);
                }

                frontend.Settings.PresetTimeMode = TOnOff.EOn;

                // The channel sensitivity is reset to the transducer's nominal value, so the
                // calibration starts from the nominal figure and not from an earlier calibrated
                // one.
                model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = (float)model.GetCurrentTransducer(channel).NominalSensitivity;

                if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    frontend.Settings.MicrophoneType = MicrophoneType.Unknown;
                    // Worked example: a nominal sensitivity of 0.05 gives 20·log10(0.05) = −26.02,
                    // so CurrentSensitivity = 93.98 + 26.02 = 120.00.
                    calibration.CurrentSensitivity = (93.98 - (20 * Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity)));
                }
                else
                {
                    if (Hardware.FamilyEnum.Accelerometer == model.GetCurrentTransducer(channel).Family)
                    {
                        frontend.Settings.AccelerometerType = AccelerometerType.Unknown;
                    }

                    // Non-microphone transducers use 120 as the offset; a nominal sensitivity of
                    // 0.001 gives 120 − (−60) = 180.
                    calibration.CurrentSensitivity = (120 - (20 * Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity)));
                }
                // The high-pass filter is set for calibration; the value saved in
                // oldHighPassFilter is restored at the end.
                frontend.Settings.SetHighPassFilter(channel, THpfFrequency.Hz01);
                // Setting InternalCalibration marks the calibration as started; the restore branch
                // treats any state that has not moved on to MeasurementDone or
                // LevelStableOutOfRange as a failure.
                calibration.CurrentCalibrationState = CalibrationState.InternalCalibration;
            }
            else // Re-setting
            {
                // Starts true and is cleared by each failure branch, so only a usable result
                // reaches the accept dialog further down.
                bool storeWarningStopMeasurement = true;

                // Any state other than MeasurementDone or LevelStableOutOfRange means the
                // calibration never reached a result. It is treated as unsuccessful and the saved
                // sensitivity is restored without asking the user.
                if (calibration.CurrentCalibrationState != CalibrationState.MeasurementDone &&
                    CalibrationState.LevelStableOutOfRange != calibration.CurrentCalibrationState)
                {
                    // Init is cleared only for the length of the Stop transition and then put
                    // back, so the caller's Init value survives the stop.
                    bool init = this.Init;
                    this.Init = false;
                    this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Stop);
                    this.Init = init;
                    storeWarningStopMeasurement = false;

                    // On this failure path the last calibration sensitivity also gets the old
                    // value, so no new figure is recorded.
                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = oldSensitivityParameter;  // Store behind
                    model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = oldSensitivityParameter;

                    calibration.CalibrationSuccess = false;
                    calibration.CurrentCalibrationState = CalibrationState.Failed;
                }
                else if (calibration.CurrentCalibrationState == CalibrationState.LevelStableOutOfRange)
                {
                    // Out-of-range level: the old sensitivity goes back, then the user is warned
                    // before the state machine is stopped.
                    model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = oldSensitivityParameter; // Store behind
                    calibration.CalibrationSuccess = false;
                    calibration.CurrentCalibrationState = CalibrationState.Failed;

                    storeWarningStopMeasurement = false;
                    string poptext = model.Localization.GetString("CalibrationState.Enum.Failed") + ".\r\n";
                    poptext += model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");
                    model.QueryUser(poptext, PopUpButtons.Ok, PopUpSeverity.Warning);
                    bool init = this.Init;
                    this.Init = false;
                    this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Stop);
                    this.Init = init;
                }
                else if (calibrationHistory.InitialCalibration != null &&
                    input == InputEnum.TopSocket && calibrationHistory.InitialCalibration.Input == InputEnum.TopSocket &&
                    model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    var calibratedSensitivity = calibrationHistory.InitialCalibration.Sensitivity;
                    // The stored sensitivity is turned into the same dB scale as
                    // CalculatedSensitivity so the two can be compared directly.
                    calibratedSensitivity = (93.98 - (20 * Math.Log10(calibratedSensitivity)));
                    // The tolerance is ±1.5 dB around the initial value: with an initial 0.05
                    // (120.00), a result of 121.2 passes and 121.6 fails.
                    if (calibration.CalculatedSensitivity > calibratedSensitivity + 1.5 || calibration.CalculatedSensitivity < calibratedSensitivity - 1.5)
                    {
                        model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = oldSensitivityParameter;
                        calibration.CalibrationSuccess = false;
                        calibration.CurrentCalibrationState = CalibrationState.Failed;

                        storeWarningStopMeasurement = false;
                        string poptext = model.Localization.GetString("CalibrationState.Enum.Failed") + ".\r\n";
                        poptext += model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");
                        model.QueryUser(poptext, PopUpButtons.Ok, PopUpSeverity.Warning);

                        bool init = this.Init;
                        this.Init = false;
                        this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Stop);
                        this.Init = init;
                    }
                }

                if (storeWarningStopMeasurement)
                {
                    IParameter d = model.SystemParameters["CalibrationDeviationFromInitial" + ch];
                    // The unit suffix is a space plus the unit text, or empty when the parameter
                    // has no output unit or unit text.
                    String u = (d.UnitOutput != null && d.UnitOutput.UnitText != null) ? (" " + d.UnitOutput.UnitText) : "";
                    IParameter s = model.SystemParameters["CalibrationSensitivity" + ch];
                    String y = (s.UnitOutput != null && s.UnitOutput.UnitText != null) ? (" " + s.UnitOutput.UnitText) : "";

                    string poptext = string.Empty;
                    double deviation = 0;

                    float sensitivity = 0;
                    // A temporary parameter with the same units as CalibrationSensitivity is used
                    // only to format the new value in the right unit.
                    IParameter sensParam = ParameterFactory.CreateScalarParameter("Sensitivity", ParameterDataType.Single);
                    sensParam.Unit = s.Unit;
                    sensParam.UnitOutput = s.UnitOutput;

                    if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                    {
                        // This reverses the dB conversion used at the start: a
                        // CalculatedSensitivity of 120 gives 10^((93.98 − 120)/20) ≈ 0.05.
                        sensitivity = (float)Math.Pow(10, (93.98 - calibration.CalculatedSensitivity) / 20);
                    }
                    else
                    {
                        // Same reverse conversion with the 120 offset: 180 gives 10^(−60/20) =
                        // 0.001.
                        sensitivity = (float)Math.Pow(10, (120 - calibration.CalculatedSensitivity) / 20);
                    }

                    sensParam.SetValue(sensitivity);
                    // The new sensitivity is formatted with the invariant culture, while the
                    // deviation below uses the current thread culture.
                    poptext = string.Format(CultureInfo.InvariantCulture, model.Localization.GetString("GUI.Calibration.NewSensitivity"), sensParam.Text("f2")) + y + "\r\n";

                    // Deviation is in dB against the sensitivity saved at the start: a new 0.05
                    // against an old 0.045 gives 20·log10(1.111) ≈ 0.92.
                    deviation = 20 * Math.Log10(sensitivity / oldSensitivityParameter);

                    poptext += string.Format(Thread.CurrentThread.CurrentCulture, model.Localization.GetString("GUI.Calibration.Deviation"), deviation) + u + "\r\n\r\n";
                    poptext += model.Localization.GetString("GUI.Calibration.AcceptCalibration");

                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = sensitivity;
                    // The new sensitivity is written before the user answers; a No answer below
                    // writes the old value back into the channel sensitivity, but
                    // LastCalibrationSensitivity keeps the new one.
                    model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = sensitivity;
                    PopUpAnswer answer = model.QueryUser(poptext, PopUpButtons.YesAndNo, PopUpSeverity.Information);

                    bool init = this.Init;
                    this.Init = false;
                    // The measurement is stopped after the dialog and before the answer is
                    // applied.
                    this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Stop);
                    this.Init = init;
                    if (answer == PopUpAnswer.Yes)
                    {
                        model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = sensitivity;
                        calibration.CalibrationSuccess = true;
                        calibration.CurrentCalibrationState = CalibrationState.Success;
                    }
                    else
                    {
                        model.SetupParameters[string.Format("Sensitivity{0}", ch)].ValueSingle = oldSensitivityParameter;
                        calibration.CalibrationSuccess = false;
                        calibration.CurrentCalibrationState = CalibrationState.UserReject;
                    }
                }

                // Every branch, success or failure, ends here, so the weighting, preset time mode,
                // transducer type, filter and recording mode are always restored.
                model.SetupParameters["BroadBandFreqWeight"].Value = this.oldBroadBandFreqWeightParameter;
                frontend.Settings.PresetTimeMode = this.oldStopModeParameter;

                // The family is read again from the current transducer, so the type restored
                // matches the one saved at the start only if the transducer has not changed in
                // between.
                switch (model.GetCurrentTransducer(channel).Family)
                {
                    case Hardware.FamilyEnum.Accelerometer:
                        frontend.Settings.SetAccelerometerType(channel, this.oldAccelerometerType);
                        break;
                    case Hardware.FamilyEnum.Microphone:
                        frontend.Settings.SetMicrophoneType(channel, this.oldMicrophoneType);
                        break;
                    default:
                        break;
                }
                frontend.Settings.SetHighPassFilter(channel, this.oldHighPassFilter);
                model.SetupParameters["SoundRecordingMode"].Value = this.oldSoundRecordingMode;
            }
        }

        #endregion Private/protected methods
    }


    /// <summary>
    /// Contains the hardware independent part of the model handling the actual measurement, the dummy part which works with no hardware.
    /// </summary>
    internal class NoMeasurementMachineReverberationTime : MeasurementMachineReverberationTime, IMeasurementMachine
    {
        #region Constructors
        /// <summary>
        /// Hands all arguments to the base constructor, with false as the fourth argument.
        /// </summary>
        public NoMeasurementMachineReverberationTime(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, false)
        {
        }
        #endregion Constructors

        #region IDisposable members
        /// <summary>
        /// Overriding the method that does the actual disposing since the base class (abstract) already has implemented the IDisposable interface
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base disposal runs only while the disposed flag is still unset.
            if (!this.disposed)
            {
                base.Dispose(disposing);
            }
        }
        #endregion IDisposable members

        #region Public methods and properties
        /// <summary>
        /// With no frontend there is nothing stored or storable, and every CPU load reads zero.
        /// </summary>
        public override bool CantStore
        {
            get { return false; }
        }

        public override float SoundCpuInstantaneousLoad
        {
            get { return 0; }
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get { return 0; }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get { return 0; }
        }

        public override String FrontendName
        {
            get { return "No frontend"; }
        }

        public override bool HasStored
        {
            get { return false; }
        }

        /// <summary>
        /// Performs necessary actions to set the model and the application into a predefined state, corresponding to 'New setup' state.
        /// </summary>
        public override void Initialize()
        {
            // Measurement outputs are created with measurements unsupported before base
            // initialization runs.
            CreateSetMeasurementOutputs(false);
            base.Initialize();
        }



        /// <summary>
        /// Adds nothing to the base behaviour; the override only forwards the flag.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);
        }

        #region IStateMachineClient implementations
        /// <summary>
        /// All state machine callbacks do nothing here, so transitions succeed without touching
        /// hardware.
        /// </summary>
        public override void BackErase()
        {
        }

        public override void DataStored()
        {
        }

        public override void DataNotStored()
        {
        }

        public override void PauseContinue()
        {
        }

        public override void ReInitialize(bool suspend)
        {
        }

        public override void Reset()
        {
        }

        public override void Start()
        {
        }

        public override void StartUp()
        {
        }

        public override void Stop()
        {
        }

        public override void Store()
        {
        }

        public override void StartCalibration()
        {
        }

        public override void ContinueCalibration()
        {
        }

        public override void StopCalibration()
        {
        }

        public override void SuspendUpdate(bool suspend)
        {
        }
        #endregion IStateMachineClient implementations

        /// <summary>
        /// No test signal can be turned on; the setter discards the value.
        /// </summary>
        public override bool TestSignal
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Every change is confirmed at once, with no prompt.
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change)
        {
            return true;
        }

        public override void Suspend()
        {
        }

        public override void UnSuspend()
        {
        }

        /// <summary>
        /// No annotations are created, so callers receive null for both annotation kinds.
        /// </summary>
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        #endregion Public methods and properties

        #region Private/protected methods
        protected override void ActionsBeforeChange()
        {
        }

        protected override void ActionsAfterChange()
        {
        }

        /// <summary>
        /// The machine never counts as having measured for a long period.
        /// </summary>
        protected override bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        /// <summary>
        /// Returns true if the PresetTimeMode commands is to be supported by this measurement mode. Shall never be supported in the Noframe class.
        /// </summary>
        protected override void PresetTimeAllowed(out bool allow)
        {
            // The out parameter is always false, so preset time is never offered in this mode.
            allow = false;
        }

        /// <summary>
        /// Setup changes never need a warning, and both change callbacks below ignore the change.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        protected override void SetupParameterChanged(bool templateParameter)
        {
        }

        protected override void SetupParameterNotCriticalChanged(bool templateParameter)
        {
        }

        #endregion Private/protected methods
    }
}
