/*
 * Keeps the model's per-channel system parameters in step with the transducer database, and writes
 * user edits of those parameters back to the current transducer object. UpdateCurrentTransducer
 * copies a channel's transducer fields into its parameters and then calls
 * UpdateCurrentCalibration, which fills the calibration, CIC and phase parameters from that
 * transducer's calibration history. Transducer_AfterChange works the other way, pushing edited
 * values into the transducer and recomputing which transducer parameters are editable through
 * UpdateEnabled. The remaining handlers resolve the Device, Template, Job and Project parameters
 * into current objects and keep the project name and the lists of template and transducer choices
 * current. Per-channel parameter names are built by appending ChannelName(channel) to a base name,
 * and most methods share the systemParameters table and the isPrimaryModel flag.
 */
#define MODEL_PERFORMANCE

using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility;
using System.Runtime.Remoting;

using PRIROLOR.BasicEnv.Application;



using PRIROLOR.BasicEnv.DebugTraces;

using PRIROLOR.BasicEnv.Hardware;




namespace PRIROLOR.BasicEnv.Application
{
    public partial class Model : PRIROLOR.BasicEnv.Application.ITemplateModelSupport, IModel, IDisposable
    {
        /// <summary>
        /// Fills every calibration-related system parameter for one channel from the channel's
        /// current transducer, leaving parameters undefined or at their defaults where there is no
        /// calibration or the stored value is absent.
        /// </summary>
        private void UpdateCurrentCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            // Only the primary model mirrors the database; any other model leaves its parameters
            // untouched.
            if (!isPrimaryModel)
                return;

            // Suffix appended to each base parameter name so that both channels share one set of
            // base names.
            String channelName = ChannelName(channel);
            ModelPerformance.Start(ModelPerformanceType.ModelUpdateCurrentCalibration);

            IPersistentDataTransducer transducer = null;
            IPersistentDataCalibration calibration = null;

            bool error = false;
            string errorMessage = null;
            // The lookup is kept apart from the parameter updates so that a database failure is
            // reported once and the method still goes on to fill the parameters with whatever was
            // read.
            try
            {
                // If this call throws, transducer stays null; if only the calibration history
                // throws, transducer is set but calibration stays null, so the error message can
                // still name the transducer.
                transducer = GetCurrentTransducer(channel);
                if (transducer != null)
                    calibration = transducer.CalibrationHistory.CurrentCalibration;
            }
            catch (Exception ex)
            {
                error = true;
                errorMessage = GetFullExceptionText(ex, null);
            }
            // After an error the user is shown the message, and the rest of the method then runs
            // with calibration null, which marks most parameters as undefined.
            if (error)
            {
                string message = String.Format("Could not retrieve the current calibration settings from transducer database for transducer: '{0}'{1}", transducer != null ? transducer.Name : "<Unknown>", errorMessage != null ? "\n" + errorMessage : "");
                DebugTraces.DebugPrint.Trace(message);
                QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
            }
            // The flags are reset here but not read again further down.
            error = false;
            errorMessage = null;
            try
            {
                PRIROLOR.Platform.Utility.IParameter currentParam;

                // The calibration time is stored in three parts of one parameter: the date and
                // time, the time zone index as its Int32 value and the daylight-saving flag as its
                // Boolean value.
                currentParam = systemParameters["CalibrationTime" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                {
                    currentParam.ValueDateTime = calibration.CalibrationTimeZone.DateTime;
                    currentParam.ValueInt32 = calibration.CalibrationTimeZone.TimeZone.Index;
                    currentParam.ValueBoolean = calibration.CalibrationTimeZone.UseDaylightSaving;
                }
                currentParam = systemParameters["CalibrationSensitivity" + channelName];
                // Without a calibration the calibration sensitivity falls back to the nominal
                // sensitivity; for example, with no calibration and a nominal sensitivity of 0.05
                // the parameter becomes 0.05, and with the nominal value undefined it becomes
                // undefined too.
                if (calibration == null)
                {
                    if (!systemParameters["TransducerNominalSensitivity" + channelName].Undefined)
                        currentParam.ValueDouble = systemParameters["TransducerNominalSensitivity" + channelName].ValueDouble;
                    else
                        currentParam.Undefined = true;
                }
                else
                    currentParam.ValueDouble = calibration.Sensitivity;

                {
                    PRIROLOR.Platform.Utility.IUnit unit;
                    PRIROLOR.Platform.Utility.IUnit unitOutput;
                    // Units are only changed when a transducer exists; with no transducer the
                    // parameter keeps the units it already had.
                    if (transducer != null)
                    {
                        // The stored unit is the raw per-volt form, and the output unit is the one
                        // shown; for an acceleration transducer the output unit follows the
                        // PhysicalUnit system parameter, giving mV per m/s² for SI and mV per g
                        // otherwise.
                        switch (transducer.SensitivityUnit)
                        {
                            case SensitivityUnitEnum.V_Pa: unit = ModelUnits.UnitVPerPa;
                                unitOutput = ModelUnits.UnitmVPerPa;
                                break;
                            case SensitivityUnitEnum.V_ms2: unit = ModelUnits.UnitVPermPers2;
                                PRIROLOR.Platform.Utility.IParameter physUnit = this.SystemParameters["PhysicalUnit"];
                                if ((PhysicalUnit)physUnit.Value == PhysicalUnit.SI)
                                    unitOutput = ModelUnits.UnitmVPermPers2;
                                else
                                    unitOutput = ModelUnits.UnitmVPerg;
                                break;
                            case SensitivityUnitEnum.V_V: unit = ModelUnits.UnitVPerV;
                                unitOutput = ModelUnits.UnitVPerV;
                                break;
                            // Any sensitivity unit not listed here is handled as volts per pascal
                            // for both the stored and the shown unit.
                            default: unit = ModelUnits.UnitVPerPa;
                                unitOutput = ModelUnits.UnitVPerPa;
                                break;
                        }
                        // Units are compared by reference, so the parameter's units are only
                        // reassigned when at least one differs from the chosen unit object.
                        if (!Object.ReferenceEquals(currentParam.Unit, unit) || !Object.ReferenceEquals(currentParam.UnitOutput, unitOutput))
                        {
                            // Both units are cleared first, so when the first new unit is assigned
                            // the other one is null rather than the old value.
                            currentParam.Unit = null;
                            currentParam.UnitOutput = null;
                            currentParam.UnitOutput = unitOutput;
                            currentParam.Unit = unit;
                        }
                    }
                }
                currentParam = systemParameters["CalibrationPreampSerialNo" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.ValueString = calibration.PreampSerialNo;
                currentParam = systemParameters["CalibrationUser" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.ValueString = calibration.User;
                currentParam = systemParameters["CalibrationInput" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.Value = calibration.Input;
                currentParam = systemParameters["CalibrationType" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.Value = calibration.CalibrationType;
                currentParam = systemParameters["IsCalibrated" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.Value = calibration.IsCalibrated;
                currentParam = systemParameters["CalibrationCalibratorSerialNo" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.ValueString = calibration.CalibratorSerialNo;
                currentParam = systemParameters["CalibrationComment" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                    currentParam.ValueString = calibration.Comment;
                // The deviation values use NaN to mean that there is nothing to compare against,
                // for example the first calibration, and NaN is shown as undefined.
                currentParam = systemParameters["CalibrationDeviationFromInitial" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                {
                    double value = calibration.DeviationFromInitial;
                    if (double.IsNaN(value))
                        currentParam.Undefined = true;
                    else
                        currentParam.ValueDouble = value;
                }
                currentParam = systemParameters["CalibrationDeviationFromLast" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                {
                    double value = calibration.DeviationFromLast;
                    if (double.IsNaN(value))
                        currentParam.Undefined = true;
                    else
                        currentParam.ValueDouble = value;
                }

                // Only a calibration sets the set-up Sensitivity; without one it keeps its value,
                // and the CIC and phase parameters below show that nothing was measured.
                if (calibration != null)
                {
                    // A template without a Sensitivity set-up parameter cannot be used here, so
                    // the lookup failure is raised as an exception, which reaches the caller after
                    // the finally block has ended the timing.
                    PRIROLOR.Platform.Utility.IParameter sensitivity = setupParameters["Sensitivity" + channelName];
                    if (sensitivity == null)
                        throw new InvalidOperationException(String.Format("Model.UpdateCurrentCalibration - the template model: '{0}' must define the 'Sensitivity' set-up parameter", this.currentTemplate.Name));
                    // The set-up parameter holds a single-precision value, so the double
                    // sensitivity is narrowed with Convert.ToSingle.
                    sensitivity.ValueSingle = Convert.ToSingle(calibration.Sensitivity);
                }

                // CIC values come from the transducer's calibration history separately from the
                // current calibration, so they can be present even when calibration is null.
                IPersistentDataCICCalibration cicCal = transducer == null ? null : transducer.CalibrationHistory.CICCalibration;

                currentParam = systemParameters["CICLevel" + channelName];
                // Double.MinValue marks a CIC value that was never measured; such values and a
                // missing CIC record both leave the parameter undefined.
                if (cicCal != null && cicCal.CICLevel != Double.MinValue)
                    currentParam.ValueDouble = cicCal.CICLevel;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICBackgroundLevelAfter" + channelName];
                if (cicCal != null && cicCal.BackgroundLevelAfter != Double.MinValue)
                    currentParam.ValueDouble = cicCal.BackgroundLevelAfter;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICBackgroundLevelBefore" + channelName];
                if (cicCal != null && cicCal.BackgroundLevelBefore != Double.MinValue)
                    currentParam.ValueDouble = cicCal.BackgroundLevelBefore;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICGeneratorLevel" + channelName];
                if (cicCal != null && cicCal.GeneratorLevel != Double.MinValue)
                    currentParam.ValueDouble = cicCal.GeneratorLevel;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICMeasLevel" + channelName];
                if (cicCal != null && cicCal.CICMeasLevel != Double.MinValue)
                    currentParam.ValueDouble = cicCal.CICMeasLevel;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICReferenceLevel" + channelName];
                if (cicCal != null && cicCal.CICReferenceLevel != Double.MinValue)
                    currentParam.ValueDouble = cicCal.CICReferenceLevel;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICReferenceTimeZone" + channelName];
                // A reference time equal to
                // PersistentDataCICCalibration.CICDefaultReferenceTimeZone counts as no reference,
                // so only a reference time different from that default is shown.
                if (cicCal == null)
                    currentParam.Undefined = true;
                else if (cicCal.CICReferenceTimeZone.DateTime.CompareTo(PersistentDataCICCalibration.CICDefaultReferenceTimeZone.DateTime) == 0 )
                    currentParam.Undefined = true;
                else
                    currentParam.Value = cicCal.CICReferenceTimeZone;
                // The CIC time and status are copied whenever a CIC record exists, with no
                // sentinel check.
                currentParam = systemParameters["CICTimeZone" + channelName];
                if (cicCal != null)
                    currentParam.Value = cicCal.CICTimeZone;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICStatus" + channelName];
                if (cicCal != null)
                    currentParam.Value = cicCal.CICStatus;
                else
                    currentParam.Undefined = true;
                currentParam = systemParameters["CICDeviationFromReference" + channelName];
                // The deviation is assigned through Value, not ValueDouble, after the same
                // Double.MinValue check as the CIC levels.
                if (cicCal != null && cicCal.DeviationFromReference != Double.MinValue)
                    currentParam.Value = cicCal.DeviationFromReference;
                else
                    currentParam.Undefined = true;

                // The phase calibration time uses the same three-part layout as CalibrationTime:
                // date and time, time zone index and daylight-saving flag.
                currentParam = SystemParameters["PhaseCalibrationTime" + channelName];
                if (calibration == null)
                    currentParam.Undefined = true;
                else
                {
                    currentParam.ValueDateTime = calibration.PhaseCalibrationTimeZone.DateTime;
                    currentParam.ValueInt32 = calibration.PhaseCalibrationTimeZone.TimeZone.Index;
                    currentParam.ValueBoolean = calibration.PhaseCalibrationTimeZone.UseDaylightSaving;
                }

                // Unlike the fields above, the residual intensity index and acoustic phase
                // correction parameters are never left undefined; without a calibration they go
                // back to each parameter's DefaultValue.
                currentParam = SystemParameters["PressureResidualIntensityIndexOctaves" + channelName];
                if (calibration == null)
                    currentParam.Value = currentParam.DefaultValue;
                else
                    currentParam.Value = calibration.PressureResidualIntensityIndexOctaves;

                // This parameter's name ends in ThirdOctave while the calibration property ends in
                // ThirdOctaves; both are used as written here.
                currentParam = SystemParameters["PressureResidualIntensityIndexThirdOctave" + channelName];
                if (calibration == null)
                    currentParam.Value = currentParam.DefaultValue;
                else
                    currentParam.Value = calibration.PressureResidualIntensityIndexThirdOctaves;

                currentParam = SystemParameters["AcousticPhaseCorrectionHF" + channelName];
                if (calibration == null)
                    currentParam.Value = currentParam.DefaultValue;
                else
                    currentParam.Value = calibration.AcousticPhaseCorrectionHF;

                currentParam = SystemParameters["AcousticPhaseCorrectionLF" + channelName];
                if (calibration == null)
                    currentParam.Value = currentParam.DefaultValue;
                else
                    currentParam.Value = calibration.AcousticPhaseCorrectionLF;
            }
            finally
            {
                // The finally block ends the timing even when a parameter assignment throws, so
                // each Start above is matched by an End.
                ModelPerformance.End(ModelPerformanceType.ModelUpdateCurrentCalibration);
            }
        }

        /// <summary>
        /// Sets the Enabled state of the channel's editable transducer parameters, so that
        /// properties fixed by a known transducer type cannot be edited while those of an unknown
        /// or direct transducer can.
        /// </summary>
        private void UpdateEnabled(IPersistentDataTransducer myTransducer, TChannels channel)
        {
            PRIROLOR.Platform.Utility.IParameter param = null;

            // True for a microphone or accelerometer whose type is Unknown, or for a direct
            // transducer; for these the nominal sensitivity and the related electrical settings
            // can be edited.
            bool enablePreCross = (myTransducer is IPersistentDataMicrophoneTransducer && ((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType == MicrophoneType.Unknown
            || myTransducer is IPersistentDataAccelerometerTransducer && ((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType == AccelerometerType.Unknown
            || myTransducer is IPersistentDataDirectTransducer);

            // minimumModel is true for every instrument type except the two light types below, and
            // it decides whether the polarization, weight and CCLD parameters are touched at all.
            bool minimumModel = true;
            switch (InstrumentType)
            {
                case InstrumentTypes.Type2250Light:
                case InstrumentTypes.Type2250MatronLight:
                    minimumModel = false;
                    break;
                default:
                    break;
            }


            string channelName = ChannelName(channel);

            // This first pass, based on the transducer object, only runs when the channel's
            // nominal sensitivity parameter exists.
            param = systemParameters["TransducerNominalSensitivity" + channelName];
            if (param != null)
            {
                param.Enabled = enablePreCross;
                param = systemParameters["TransducerPreampSerialNo" + channelName];
                param.Enabled = true;

                if (myTransducer is IPersistentDataMicrophoneTransducer)
                {
                    // The polarization voltage parameter is handled on every non-light instrument
                    // and, among light instruments, only on a Type2250Light of generation G4 or
                    // later.
                    if (minimumModel || (InstrumentType == InstrumentTypes.Type2250Light && slmGeneration >= SlmGeneration.G4))
                    {
                        param = systemParameters["TransducerUsePolarizationVoltage" + channelName];
                        param.Enabled = enablePreCross;
                    }
                    param = systemParameters["TransducerIsFreeField" + channelName];
                    param.Enabled = enablePreCross;
                    param = systemParameters["TransducerCapacitance" + channelName];
                    param.Enabled = enablePreCross;
                }
                else
                    if (myTransducer is IPersistentDataAccelerometerTransducer)
                {
                    if (minimumModel)
                    {
                        param = systemParameters["TransducerWeight" + channelName];
                        // Weight can only be edited for an accelerometer of unknown type, because
                        // a known type fixes it.
                        if (((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType == AccelerometerType.Unknown)
                            param.Enabled = true;
                        else
                            param.Enabled = false;
                    }
                }

                if (minimumModel)
                {
                    param = systemParameters["TransducerIsCCLDPowered" + channelName];
                    param.Enabled = enablePreCross;
                }
            }

            // The second pass works out enablePreCross again from the system parameters instead of
            // the object and writes the same parameters, so its result is the one that stays.
            enablePreCross = false;
            param = systemParameters["TransducerFamily" + channelName];
            // An undefined family, a microphone or accelerometer whose type parameter is undefined
            // or Unknown, or an auxiliary transducer enables editing; any other family leaves it
            // false.
            if (param.Undefined)
                enablePreCross = true;
            else
            {
                switch ((PRIROLOR.BasicEnv.Hardware.FamilyEnum)param.Value)
                {
                    case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone:
                        if (systemParameters["MicrophoneType" + channelName].Undefined || (MicrophoneType)systemParameters["MicrophoneType" + channelName].Value == MicrophoneType.Unknown)
                            enablePreCross = true;
                        break;
                    case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer:
                        if (systemParameters["AccelerometerType" + channelName].Undefined || (AccelerometerType)systemParameters["AccelerometerType" + channelName].Value == AccelerometerType.Unknown)
                            enablePreCross = true;
                        break;
                    case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Auxiliary:
                        enablePreCross = true;
                        break;
                }
            }
            // Here the parameters are indexed without a null check, so the channel's nominal
            // sensitivity parameter must exist.
            param = systemParameters["TransducerNominalSensitivity" + channelName];
            param.Enabled = enablePreCross;
            param = systemParameters["TransducerPreampSerialNo" + channelName];
            param.Enabled = true;

            // The transducer-type tests still use the object passed in, while the enable value now
            // comes from the parameters.
            if (myTransducer is IPersistentDataMicrophoneTransducer)
            {
                if (minimumModel || (InstrumentType == InstrumentTypes.Type2250Light && slmGeneration >= SlmGeneration.G4))
                {
                    param = systemParameters["TransducerUsePolarizationVoltage" + channelName];
                    param.Enabled = enablePreCross;
                }
                param = systemParameters["TransducerIsFreeField" + channelName];
                param.Enabled = enablePreCross;
                param = systemParameters["TransducerCapacitance" + channelName];
                param.Enabled = enablePreCross;
            }
            else
                if (myTransducer is IPersistentDataAccelerometerTransducer)
            {
                if (minimumModel)
                {
                    param = systemParameters["TransducerWeight" + channelName];

                    if (((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType == AccelerometerType.Unknown)
                        param.Enabled = true;
                    else
                        param.Enabled = false;
                }
            }

            if (minimumModel)
            {
                param = systemParameters["TransducerIsCCLDPowered" + channelName];
                param.Enabled = enablePreCross;
            }
        }

        /// <summary>
        /// Handles a change to one of a channel's transducer parameters by copying the new value
        /// into that channel's current transducer object and then refreshing which parameters can
        /// be edited.
        /// </summary>
        private void Transducer_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            PRIROLOR.Platform.Utility.IParameter param = (PRIROLOR.Platform.Utility.IParameter)sender;
            string name = param.Name;
            // Removing the second channel's suffix reduces both channels' parameter names to one
            // base name, so the single switch below handles both channels.
            if (name.EndsWith(ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)))
                name = name.Substring(0, name.Length - ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2).Length);
            // The channel is taken from the full, unstripped name, because the suffix is what
            // tells the two channels apart.
            PRIROLOR.BasicEnv.Hardware.TChannels channel = GetChannel(param.Name);
            // The transducer is used without a null check in every case below, so a current
            // transducer must exist for the channel whenever one of these parameters changes.
            IPersistentDataTransducer transducer = GetCurrentTransducer(channel);
            // Only value changes are copied; changes to other parts of the parameter, such as its
            // undefined state, are ignored.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    switch (name)
                    {
                        case "TransducerSerialNo":
                            // Text fields are written from the parameter's text form, and numeric
                            // and Boolean fields from the typed values.
                            transducer.SerialNo = param.Text();
                            break;
                        case "TransducerName":
                            transducer.Name = param.Text();
                            break;
                        case "TransducerDescription":
                            transducer.Description = param.Text();
                            break;
                        case "TransducerPreampSerialNo":
                            // Fields that exist only on one transducer type are written only when
                            // the transducer has that interface; otherwise the edit is dropped
                            // without error.
                            if (transducer is IPersistentDataMicrophoneTransducer)
                            {
                                ((IPersistentDataMicrophoneTransducer)transducer).PreampSerialNo = param.Text();
                            }
                            break;
                        case "TransducerFamily":
                            transducer.Family = (PRIROLOR.BasicEnv.Hardware.FamilyEnum)param.Value;
                            break;
                        case "MicrophoneType":
                            if (transducer is IPersistentDataMicrophoneTransducer)
                            {
                                ((IPersistentDataMicrophoneTransducer)transducer).MicrophoneType = (MicrophoneType)param.Value;
                            }
                            break;
                        case "AccelerometerType":
                            if (transducer is IPersistentDataAccelerometerTransducer)
                            {
                                ((IPersistentDataAccelerometerTransducer)transducer).AccelerometerType = (AccelerometerType)param.Value;
                            }
                            break;
                        case "TransducerNominalSensitivity":
                            transducer.NominalSensitivity = param.ValueDouble;
                            break;
                        case "TransducerUsePolarizationVoltage":
                            if (transducer is IPersistentDataMicrophoneTransducer)
                            {
                                ((IPersistentDataMicrophoneTransducer)transducer).UsePolarizationVoltage = param.ValueBoolean;
                            }
                            break;
                        case "TransducerIsFreeField":
                            if (transducer is IPersistentDataMicrophoneTransducer)
                            {
                                ((IPersistentDataMicrophoneTransducer)transducer).IsFreeField = param.ValueBoolean;
                            }
                            break;
                        case "TransducerCapacitance":
                            if (transducer is IPersistentDataMicrophoneTransducer)
                            {
                                ((IPersistentDataMicrophoneTransducer)transducer).Capacitance = param.ValueDouble;
                            }
                            break;
                        case "TransducerIsCCLDPowered":
                            transducer.IsCCLDPowered = param.ValueBoolean;
                            break;
                        case "TransducerWeight":
                            if (transducer is IPersistentDataAccelerometerTransducer)
                            {
                                ((IPersistentDataAccelerometerTransducer)transducer).Weight = param.ValueDouble;
                            }
                            break;
                        default: break;
                    }
                    // Any value change, including one of a name that no case matches, recomputes
                    // the Enabled states, because a family or type change can change which
                    // parameters are editable.
                    UpdateEnabled(transducer, channel);
                    break;
            }
        }

        /// <summary>
        /// Copies the current transducer of a channel into that channel's system parameters and
        /// then refreshes its calibration parameters; it does nothing on a secondary model or when
        /// the channel has no current transducer.
        /// </summary>
        public void UpdateCurrentTransducer(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            if (!isPrimaryModel)
                return;

            String channelName = ChannelName(channel);
            ModelPerformance.Start(ModelPerformanceType.ModelUpdateCurrentTransducer);
            IPersistentDataTransducer transducer = GetCurrentTransducer(channel);
            PRIROLOR.Platform.Utility.IParameter param = null;

            // With no transducer the parameters keep the values of the last transducer shown.
            if (transducer == null)
                return;

            param = systemParameters["TransducerId" + channelName];
            param.ValueString = transducer.Id;
            param = systemParameters["TransducerSerialNo" + channelName];
            param.ValueString = transducer.SerialNo;
            param = systemParameters["TransducerName" + channelName];
            param.ValueString = transducer.Name;
            param = systemParameters["TransducerFriendlyName" + channelName];
            param.ValueString = transducer.FriendlyName;
            param = systemParameters["TransducerFamily" + channelName];
            param.Value = transducer.Family;
            param = systemParameters["MicrophoneType" + channelName];
            // The microphone and accelerometer type parameters are only set when the transducer
            // has the matching interface; otherwise they keep their earlier value.
            if (transducer is IPersistentDataMicrophoneTransducer)
                param.Value = ((IPersistentDataMicrophoneTransducer)transducer).MicrophoneType;
            param = systemParameters["AccelerometerType" + channelName];
            if (transducer is IPersistentDataAccelerometerTransducer)
                param.Value = ((IPersistentDataAccelerometerTransducer)transducer).AccelerometerType;
            param = systemParameters["TransducerNominalSensitivity" + channelName];
            // When the history holds exactly one calibration, its sensitivity is set to the
            // nominal sensitivity; for example, a single calibration of 0.048 with a nominal value
            // of 0.050 is changed to 0.050, while with two or more calibrations nothing is
            // changed.
            if ((transducer.CalibrationHistory.Calibrations != null) && (transducer.CalibrationHistory.Calibrations.Count == 1) && (transducer.CalibrationHistory.Calibrations[0].Sensitivity != transducer.NominalSensitivity))
            {
                transducer.CalibrationHistory.Calibrations[0].Sensitivity = transducer.NominalSensitivity;
            }
            param.Value = transducer.NominalSensitivity;
            {
                PRIROLOR.Platform.Utility.IUnit unit;
                PRIROLOR.Platform.Utility.IUnit unitOutput;
                // Same unit choice as in UpdateCurrentCalibration, except that an unlisted unit
                // here shows as millivolts per pascal instead of volts per pascal.
                switch (transducer.SensitivityUnit)
                {
                    case SensitivityUnitEnum.V_Pa: unit = ModelUnits.UnitVPerPa;
                        unitOutput = ModelUnits.UnitmVPerPa;
                        break;
                    case SensitivityUnitEnum.V_ms2: unit = ModelUnits.UnitVPermPers2;
                        PRIROLOR.Platform.Utility.IParameter physUnit = this.SystemParameters["PhysicalUnit"];
                        if ((PhysicalUnit)physUnit.Value == PhysicalUnit.SI)
                            unitOutput = ModelUnits.UnitmVPermPers2;
                        else
                            unitOutput = ModelUnits.UnitmVPerg;
                        break;
                    case SensitivityUnitEnum.V_V: unit = ModelUnits.UnitVPerV;
                        unitOutput = ModelUnits.UnitVPerV;
                        break;
                    default: unit = ModelUnits.UnitVPerPa;
                        unitOutput = ModelUnits.UnitmVPerPa;
                        break;
                }
                // The units are cleared first and then assigned only when either one differs by
                // reference from the chosen unit object; here the stored unit is assigned before
                // the output unit.
                if (!Object.ReferenceEquals(param.Unit, unit) || !Object.ReferenceEquals(param.UnitOutput, unitOutput))
                {
                    param.Unit = null;
                    param.UnitOutput = null;
                    param.Unit = unit;
                    param.UnitOutput = unitOutput;
                }
            }
            param = systemParameters["TransducerSensitivityUnit" + channelName];
            param.Value = transducer.SensitivityUnit;
            // Fields that the transducer type does not have are set to a neutral value, zero or
            // false, so nothing from the previous transducer is left showing.
            param = systemParameters["TransducerCapacitance" + channelName];
            if (transducer is IPersistentDataMicrophoneTransducer)
                param.ValueDouble = ((IPersistentDataMicrophoneTransducer)transducer).Capacitance;
            else
                param.ValueDouble = 0;
            param = systemParameters["TransducerWeight" + channelName];
            if (transducer is IPersistentDataAccelerometerTransducer)
                param.ValueDouble = ((IPersistentDataAccelerometerTransducer)transducer).Weight;
            else
                param.ValueDouble = 0;
            param = systemParameters["TransducerUsePolarizationVoltage" + channelName];
            if (transducer is IPersistentDataMicrophoneTransducer)
                param.ValueBoolean = ((IPersistentDataMicrophoneTransducer)transducer).UsePolarizationVoltage;
            else
                param.ValueBoolean = false;
            param = systemParameters["TransducerIsFreeField" + channelName];
            if (transducer is IPersistentDataMicrophoneTransducer)
                param.ValueBoolean = ((IPersistentDataMicrophoneTransducer)transducer).IsFreeField;
            else
                param.ValueBoolean = false;
            param = systemParameters["TransducerIsCCLDPowered" + channelName];
            param.ValueBoolean = transducer.IsCCLDPowered;
            // The preamplifier serial number is only written for a microphone, so for any other
            // type it keeps its earlier value.
            param = systemParameters["TransducerPreampSerialNo" + channelName];
            if (transducer is IPersistentDataMicrophoneTransducer)
                param.ValueString = ((IPersistentDataMicrophoneTransducer)transducer).PreampSerialNo;
            param = systemParameters["TransducerDescription" + channelName];
            param.ValueString = transducer.Description;
            param = systemParameters["MicrophonePart" + channelName];
            // A transducer with no microphone part interface is shown as NonePart.
            if (transducer is IPersistentDataMicrophonePartTransducer)
                param.Value = ((IPersistentDataMicrophonePartTransducer)transducer).Part;
            else
                param.Value = MicrophonePartType.NonePart;
            // The transducer is stored on the TransducerChanged parameter before its value is set
            // to the channel, so anything reacting to that value change can already read the
            // transducer from UserObject.
            param = systemParameters["TransducerChanged"];
            param.UserObject = transducer;
            param.Value = channel;
            // The calibration refresh runs last because, without a calibration, it takes the
            // calibration sensitivity from the nominal sensitivity parameter written above.
            this.UpdateCurrentCalibration(channel);
            ModelPerformance.End(ModelPerformanceType.ModelUpdateCurrentTransducer);
        }

        /// <summary>
        /// Proposes a new project name unless the current project is already saved; with reset true
        /// the next name is worked out without a base name, otherwise from the name the parameter
        /// holds now.
        /// </summary>
        public void UpdateProjectName(bool reset)
        {
            PRIROLOR.Platform.Utility.IParameter projectNameParam = systemParameters["ProjectName"];
            if (currentProjectIsSaved)
                return;
            // A name is only proposed when there is a current job whose device is valid; otherwise
            // the parameter is left as it is.
            if (currentJob != null && currentJob.Device.IsValid)
            {
                String projectName;
                if (reset)
                    projectName = null;
                else
                    projectName = projectNameParam.ValueString;
                projectNameParam.ValueString = GetNextProjectName(projectName);
            }
        }

        /// <summary>
        /// Loads the paths of the current user's top-level templates into the list of choices of
        /// the Template parameter.
        /// </summary>
        private void UpdateTemplateNames()
        {
            string[] templates = null;
            int templateCnt = 0;
            // With no current user the path array is empty and templateCnt stays zero.
            if (currentUser != null)
            {
                IPersistentDataTemplateCollection templateCollection = currentUser.TopTemplateFolder.Templates;
                templateCnt = templateCollection.Count;
                templates = new string[templateCnt];
                for (int i = 0; i < templateCnt; i++)
                {
                    templates[i] = templateCollection[i].Path;
                }
            }
            else
            {
                templates = new string[0];
            }

            PRIROLOR.Platform.Utility.IParameter templateParam = systemParameters["Template"];
            // The first element of the parameter's value domain is taken to be an explicit list;
            // the cast throws if it is any other kind of domain.
            PRIROLOR.Platform.Utility.IValueDomainExplicitList templateNames = (PRIROLOR.Platform.Utility.IValueDomainExplicitList)templateParam.ValueDomain.Elements[0];

            // The list is only replaced when there is at least one template, so with zero
            // templates the earlier choices remain.
            if (templateCnt > 0)
            {
                templateNames.ListValues = (object[])templates;
            }
        }

        /// <summary>
        /// Rebuilds the choice lists of both channels' TransducerId parameters from every
        /// transducer in the database, with the ids as stored values and the friendly names as
        /// shown texts.
        /// </summary>
        private void UpdateTransducers()
        {
            if (!isPrimaryModel)
                return;

            ModelPerformance.Start(ModelPerformanceType.ModelUpdateTransducers);
            IPersistentDataTransducerCollection transducers = persistentData.TransducerDatabase.Transducers;

            int cnt = transducers.Count;
            // The two arrays are filled in the same order, so the text at index i always names the
            // transducer whose id is at index i.
            string[] transIds = new string[cnt];
            string[] transNames = new string[cnt];
            for (int i = 0; i < cnt; i++)
            {
                IPersistentDataTransducer transducer = transducers[i];
                transIds[i] = transducer.Id;
                transNames[i] = transducer.FriendlyName;
            }
            PRIROLOR.Platform.Utility.IParameter param = systemParameters["TransducerId"];
            PRIROLOR.Platform.Utility.IValueDomainExplicitList transNamesChildDomain = (PRIROLOR.Platform.Utility.IValueDomainExplicitList)param.ValueDomain.Elements[0];
            transNamesChildDomain.ListValues = (object[])transIds;
            transNamesChildDomain.ListTexts = transNames;
            // The first channel's parameter has no suffix, and the second channel's has its
            // suffix; both get the same arrays.
            param = systemParameters["TransducerId" + ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)];
            transNamesChildDomain = (PRIROLOR.Platform.Utility.IValueDomainExplicitList)param.ValueDomain.Elements[0];
            transNamesChildDomain.ListValues = (object[])transIds;
            transNamesChildDomain.ListTexts = transNames;

            ModelPerformance.End(ModelPerformanceType.ModelUpdateTransducers);
        }

        /// <summary>
        /// Runs on a separate thread and shows a wait message every 250 milliseconds until
        /// pleaseWaitFinished is set; waitMessageType and waitMessageParam, set elsewhere, choose
        /// the text on each pass.
        /// </summary>
        private void PleaseWaitThreadProc()
        {
            while (!pleaseWaitFinished)
            {
                string message = "";
                string waitMsg = "";
                // A wait type with no case here leaves the message empty, and the empty message is
                // still shown.
                switch (waitMessageType)
                {
                    case WaitMessageType.WaitMessageCheckingFileSystem:
                        // The disk-checking text is only built when there is a parameter to
                        // insert; otherwise the message stays empty.
                        if (!String.IsNullOrEmpty(waitMessageParam))
                        {
                            waitMsg = Localization.GetString("GUI.Explorer.CheckingDisk");
                            message = String.Format(waitMsg, waitMessageParam);
                        }
                        break;
                    case WaitMessageType.WaitMessageFormatting:
                        waitMsg = Localization.GetString("GUI.Explorer.FormattingDisk");
                        // The formatting progress is read again on each pass, so the percentage
                        // shown updates every 250 milliseconds.
                        int percent = DiskToolsWrapper.GetProgress();
                        message = String.Format(waitMsg + "\r\n" + percent.ToString() + "%");
                        break;
                }
                ShowMessage(message, PopUpSeverity.Information);
                // Because the flag is only checked once per pass, the loop can run up to one more
                // 250 millisecond pass after pleaseWaitFinished is set.
                PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Refreshes the removable devices of the persistent data, then the device list of each
        /// user; with no user collection only the removable devices are refreshed.
        /// </summary>
        private void UpdatePersistentData()
        {
            ((PersistentData)persistentData).UpdateRemovableDevices();

            if (persistentData.Users != null)
            {
                int usrCnt = persistentData.Users.Count;
                for (int i = 0; i < usrCnt; i++)
                {
                    ((PersistentDataUser)persistentData.Users[i]).RefreshDevices();
                }
            }
        }

        /// <summary>
        /// Raises CultureChanged for subscribers and then passes the same change on to the view
        /// model, if there is one.
        /// </summary>
        protected internal virtual void OnCultureChanged(CultureChanges cultureChanges)
        {
            if (CultureChanged != null)
            {
                CultureChanged(this, new CultureEventArgs(cultureChanges));
            }
            if (viewModel != null)
                viewModel.OnCultureChanged(cultureChanges);
        }

        /// <summary>
        /// deviceParam's AfterChange method for reacting an after change event
        /// </summary>
        private void deviceParam_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // Without a current user there is nothing to look the device up in, so the change is
            // ignored.
            if (currentUser == null)
                return;

            PRIROLOR.Platform.Utility.IParameter param = systemParameters["Device"];
            switch (eventArgs.Part)
            {
                case PRIROLOR.Platform.Utility.ParameterChange.Value:
                    // The parameter text is parsed as a GUID, so a value that is not in GUID
                    // format makes the Guid constructor throw.
                    IPersistentDataDevice device = currentUser.GetDevice(new Guid(param.ValueString));
                    CurrentDevice = device;
                    // If the CurrentDevice setter ends up on a different device than the one
                    // requested, the parameter is set back to that device's GUID so that the two
                    // agree.
                    if (CurrentDevice != null && CurrentDevice != device)
                        param.ValueString = CurrentDevice.Guid.ToString();
                    break;
                case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
                    // The current device is only cleared when the parameter really became
                    // undefined, not when it became defined again.
                    if (param.Undefined)
                    {
                        this.CurrentDevice = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// templateParam's AfterChange method for reacting an after change event
        /// </summary>
        private void templateParam_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // Without a current user there is no template folder to resolve the path against.
            if (currentUser == null)
                return;

            PRIROLOR.Platform.Utility.IParameter param = systemParameters["Template"];
            switch (eventArgs.Part)
            {
                case PRIROLOR.Platform.Utility.ParameterChange.Value:
                    // Unlike the device, job and project handlers, the template result is not
                    // written back to the parameter.
                    CurrentTemplate = currentUser.GetTemplateFromPath(param.ValueString);
                    break;
                case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
                    if (param.Undefined)
                    {
                        this.CurrentTemplate = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// jobParam's AfterChange method for reacting an after change event
        /// </summary>
        private void jobParam_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // A job path can only be resolved on a current device, so without one the change is
            // ignored.
            if (currentDevice == null)
                return;
            PRIROLOR.Platform.Utility.IParameter param = systemParameters["Job"];
            switch (eventArgs.Part)
            {
                case PRIROLOR.Platform.Utility.ParameterChange.Value:
                    IPersistentDataJob newJob = currentDevice.GetJobFromPath(param.ValueString);
                    CurrentJob = newJob;
                    // As with the device, a CurrentJob that differs from the one requested is
                    // written back as its path, keeping the parameter and the current job in step.
                    if (CurrentJob != null && CurrentJob != newJob)
                        param.ValueString = CurrentJob.Path;
                    break;
                case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
                    if (param.Undefined)
                    {
                        this.CurrentJob = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// projectParam's AfterChange method for reacting an after change event
        /// </summary>
        private void projectParam_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // Projects are looked up by name within the current job, so without a job the change
            // is ignored.
            if (currentJob == null)
                return;
            PRIROLOR.Platform.Utility.IParameter param = systemParameters["Project"];
            switch (eventArgs.Part)
            {
                case PRIROLOR.Platform.Utility.ParameterChange.Value:
                    IPersistentDataProject project = currentJob.GetProject(param.ValueString);
                    CurrentProject = project;
                    // A CurrentProject that differs from the one requested is written back to the
                    // parameter by its name.
                    if (CurrentProject != null && CurrentProject != project)
                        param.ValueString = CurrentProject.Name;
                    break;
                case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
                    if (param.Undefined)
                    {
                        this.CurrentProject = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// projectNameParam's AfterChange method for reacting an after change event
        /// </summary>
        private void projectNameParam_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // Copies an edited project name into the Project parameter, but only when there is a
            // current job and a current project and no project is being loaded.
            if (currentJob == null)
                return;
            PRIROLOR.Platform.Utility.IParameter param = (PRIROLOR.Platform.Utility.IParameter)sender;
            // While a project is loading, the name parameter is being filled from the project
            // itself, so that change is not passed back to the Project parameter.
            if (loadingProject)
                return;
            switch (eventArgs.Part)
            {
                case PRIROLOR.Platform.Utility.ParameterChange.Value:
                    if (currentProject != null)
                    {
                        string projectName = param.ValueString;
                        PRIROLOR.Platform.Utility.IParameter projectParam = systemParameters["Project"];
                        // SetValue on the Project parameter passes the name along, so the Project
                        // parameter's change handling then works with the new name.
                        projectParam.SetValue(projectName);
                    }
                    break;
                case PRIROLOR.Platform.Utility.ParameterChange.Undefined:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// UILanguageParameter's AfterChange method for reacting an after change event
        /// </summary>
        private void UILanguageParameter_AfterChange(object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            // A language change rebuilds the transducer choice lists; other kinds of change to the
            // parameter are ignored.
            PRIROLOR.Platform.Utility.IParameter param = (PRIROLOR.Platform.Utility.IParameter)sender;

            switch (eventArgs.Part)
            {
                case PRIROLOR.Platform.Utility.ParameterChange.Value:
                    UpdateTransducers();
                    break;
                default: break;
            }
        }
    }
}
