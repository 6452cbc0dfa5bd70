/*
 * Defines the parameter group that holds one measurement channel's transducer description,
 * calibration record, CIC check results and phase data, with each parameter created, localized and
 * added to Parameters in the constructor. The constructor builds the group in numbered blocks and
 * steps Version up before each later block, reaching 7 at the end. SetupLoaded runs after stored
 * values are loaded and uses the same block numbers: any parameter from a block newer than the
 * saved version is reset to its default. Names are each constant plus a channel suffix, while
 * localization keys are the bare constants, so both channels share their texts.
 */
using System;


using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Each parameter is registered under its constant plus channelName, and the constants also
    /// serve as localization keys; the same class therefore builds the group for either channel,
    /// and a second instance cannot collide with the first by name.
    /// </summary>
    public class TransducerParameterGroup : ModelParameterGroup
    {
        #region Parameter name constants
        /// <summary>
        /// These constants are bare names with no channel suffix; index Parameters with the
        /// constant plus channelName, because the bare constant alone only finds parameters of a
        /// group whose channelName is empty.
        /// </summary>
        public const string TransducerId = "TransducerId";
        public const string TransducerFriendlyName = "TransducerFriendlyName";
        public const string TransducerSerialNoName = "TransducerSerialNo";
        public const string TransducerNameName = "TransducerName";
        public const string TransducerFamilyName = "TransducerFamily";
        public const string TransducerFamilyNameList = "TransducerFamilyList";
        public const string MicrophoneTypeName = "MicrophoneType";
        public const string AccelerometerTypeName = "AccelerometerType";
        public const string TransducerNominalSensitivityName = "TransducerNominalSensitivity";
        public const string TransducerSensitivityUnitName = "TransducerSensitivityUnit";
        public const string TransducerCapacitanceName = "TransducerCapacitance";
        public const string TransducerWeightName = "TransducerWeight";
        public const string TransducerUsePolarizationVoltageName = "TransducerUsePolarizationVoltage";
        public const string TransducerIsFreeFieldName = "TransducerIsFreeField";
        public const string TransducerIsCCLDPoweredName = "TransducerIsCCLDPowered";
        public const string TransducerPreampSerialNoName = "TransducerPreampSerialNo";
        public const string TransducerDescriptionName = "TransducerDescription";
        public const string CalibrationTimeName = "CalibrationTime";
        public const string CalibrationSensitivityName = "CalibrationSensitivity";
        public const string CalibrationPreampSerialNoName = "CalibrationPreampSerialNo";
        public const string CalibrationUserName = "CalibrationUser";
        public const string CalibrationInputName = "CalibrationInput";
        public const string CalibrationTypeName = "CalibrationType";
        public const string IsCalibratedName = "IsCalibrated";
        public const string CalibrationCalibratorSerialNoName = "CalibrationCalibratorSerialNo";
        public const string CalibrationCommentName = "CalibrationComment";
        public const string CalibrationDeviationFromInitialName = "CalibrationDeviationFromInitial";
        public const string CalibrationDeviationFromLastName = "CalibrationDeviationFromLast";
        public const string CICReferenceLevelName = "CICReferenceLevel";
        public const string CICReferenceTimeZoneName = "CICReferenceTimeZone";
        public const string CICTimeZoneName = "CICTimeZone";
        public const string CICMeasLevelName = "CICMeasLevel";
        public const string CICBackgroundLevelBeforeName = "CICBackgroundLevelBefore";
        public const string CICBackgroundLevelAfterName = "CICBackgroundLevelAfter";
        public const string CICGeneratorLevelName = "CICGeneratorLevel";
        public const string CICLevelName = "CICLevel";
        public const string CICStatusName = "CICStatus";
        public const string CICDeviationFromReferenceName = "CICDeviationFromReference";
        public const string MicrophonePartName = "MicrophonePart";
        public const string AcousticPhaseCorrectionHFName = "AcousticPhaseCorrectionHF";
        public const string AcousticPhaseCorrectionLFName = "AcousticPhaseCorrectionLF";
        public const string PressureResidualIntensityIndexOctavesName = "PressureResidualIntensityIndexOctaves";
        public const string PressureResidualIntensityIndexThirdOctaveName = "PressureResidualIntensityIndexThirdOctave";
        public const string PhaseCalibrationTimeName = "PhaseCalibrationTime";
        #endregion
        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base class; the finalizer at the end
        /// of the class calls it with false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }
        /// <summary>
        /// Shared list of allowed values passed to every Boolean parameter in the group
        /// (polarization voltage, free field, CCLD powered and IsCalibrated).
        /// </summary>
        readonly object[] booleanList = new object[2] { false, true };
        /// <summary>
        /// One-element array holding only the empty string; it is passed to the TransducerId
        /// parameter only when the constructor's validation flag is true.
        /// </summary>
        readonly string[] transducerIdList = new string[] { "" };
        /// <summary>
        /// Suffix appended to every parameter name; it is set once in the constructor from the
        /// channel and reused by SetupLoaded to find the same parameters again.
        /// </summary>
        string channelName = "";
        /// <summary>
        /// Builds the whole group when lm is not null; with a null lm only channelName is set, and
        /// GroupId, Version and Parameters are left as the base class made them.
        /// </summary>
        public TransducerParameterGroup(ILocalizationManager lm, bool validation, InstrumentTypes instrumentType, TChannels channel)
            : base(lm)
        {
            // The suffix is computed before the null check, so channelName is valid even when no
            // parameters get built.
            channelName = Model.ChannelName(channel);
            if (lm != null)
            {
                // An empty suffix selects TransducerParameterGroupId and any other suffix selects
                // TransducerParameterGroupIdChannel2, so the two channel groups carry distinct
                // ids.
                if (channelName == "")
                    GroupId = (short)ParameterGroupId.TransducerParameterGroupId;
                else
                    GroupId = (short)ParameterGroupId.TransducerParameterGroupIdChannel2;
                // Version starts at 0 for the first block; later blocks raise it, and SetupLoaded
                // compares savedVersion against those same block numbers.
                Version = 0;
                IParameter p = null;
                // Only in validation mode does TransducerId get transducerIdList as a third
                // argument; otherwise it is a plain string parameter.
                if (validation)
                    p = ParameterFactory.CreateScalarParameter(TransducerId + channelName, ParameterDataType.String, transducerIdList);
                else
                    p = ParameterFactory.CreateScalarParameter(TransducerId + channelName, ParameterDataType.String);
                // UndefinedValue is set to the empty string whichever way the parameter was
                // created above.
                p.UndefinedValue = "";
                // Localization uses the bare TransducerId key while the parameter's name carries
                // the channel suffix; every parameter below follows this pattern.
                lm.Localize(p, TransducerId);
                Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(TransducerFriendlyName + channelName, ParameterDataType.String);
                lm.Localize(p, TransducerFriendlyName);
                Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(TransducerSerialNoName + channelName, ParameterDataType.String);
                lm.Localize(p, TransducerSerialNoName);
                Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(TransducerNameName + channelName, ParameterDataType.String);
                lm.Localize(p, TransducerNameName);
                Parameters.Add(p);

                // Family offers Unknown, Microphone and Accelerometer, while the version 1
                // TransducerFamilyList parameter further down offers only Unknown and
                // Accelerometer.
                p = ParameterFactory.CreateScalarParameter(TransducerFamilyName + channelName, ParameterDataType.Enum, FamilyEnum.Unknown, FamilyEnum.Microphone, FamilyEnum.Accelerometer);
                lm.Localize(p, TransducerFamilyName);
                Parameters.Add(p);

                // Instrument TypeUnknown if no instrument is connected, to stop users disconnecting instrument, creating unknown transducer
                switch (instrumentType)
                {
                    // TypeUnknown falls through to the full microphone list shared with Type2250
                    // and Type2270.
                    case InstrumentTypes.TypeUnknown:
                    case InstrumentTypes.Type2250:
                    case InstrumentTypes.Type2270:
                        p = ParameterFactory.CreateScalarParameter(MicrophoneTypeName + channelName, ParameterDataType.Enum,
                                        MicrophoneType.Unknown,
                                        MicrophoneType.M4189,
                                        MicrophoneType.M4191,
                                        MicrophoneType.M4193,
                                        MicrophoneType.M49520,
                                        MicrophoneType.M495290,
                                        MicrophoneType.M4950,
                                        MicrophoneType.M4190,
                                        MicrophoneType.M4184A0,
                                        MicrophoneType.M4197,
                                        MicrophoneType.M4939,
                                        MicrophoneType.M4181,
                                        MicrophoneType.M4184A90
                            );
                        break;
                    // The Type2250Light list is a subset of the full list, and the
                    // Type2250MatronLight list below is a subset of this one.
                    case InstrumentTypes.Type2250Light:
                        p = ParameterFactory.CreateScalarParameter(MicrophoneTypeName + channelName, ParameterDataType.Enum,
                                        MicrophoneType.Unknown,
                                        MicrophoneType.M4190,
                                        MicrophoneType.M495290,
                                        MicrophoneType.M4950,
                                        MicrophoneType.M4181,
                                        MicrophoneType.M4184A90
                            );
                        break;
                    case InstrumentTypes.Type2250MatronLight:
                        p = ParameterFactory.CreateScalarParameter(MicrophoneTypeName + channelName, ParameterDataType.Enum,
                                        MicrophoneType.Unknown,
                                        MicrophoneType.M4190,
                                        MicrophoneType.M495290,
                                        MicrophoneType.M4950
                            );
                        break;
                }
                lm.Localize(p, MicrophoneTypeName);
                Parameters.Add(p);

                // These Unit and UnitOutput settings last only until a setup is loaded;
                // SetupLoaded clears them and sets them again from the stored
                // TransducerSensitivityUnit value.
                p = ParameterFactory.CreateScalarParameter(TransducerNominalSensitivityName + channelName, ParameterDataType.Double);
                p.UnitOutput = ModelUnits.UnitmVPerPa; p.Unit = ModelUnits.UnitVPerPa;
                lm.Localize(p, TransducerNominalSensitivityName);
                // A new UserObject is created for each parameter that needs one, so a flag set on
                // one parameter is not shared by another.
                UserObject uo = new UserObject(); uo.AffixDDNotRequired = true;
                p.UserObject = uo;
                Parameters.Add(p);
                // Of the four choices, SetupLoaded assigns units for V_Pa, V_ms2 and V_V; C_ms2
                // leaves both sensitivity parameters with null Unit and UnitOutput.
                p = ParameterFactory.CreateScalarParameter(TransducerSensitivityUnitName + channelName, ParameterDataType.Enum, SensitivityUnitEnum.V_Pa, SensitivityUnitEnum.V_ms2, SensitivityUnitEnum.C_ms2, SensitivityUnitEnum.V_V);
                lm.Localize(p, TransducerSensitivityUnitName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(TransducerCapacitanceName + channelName, ParameterDataType.Double);
                p.UnitOutput = ModelUnits.UnitpF; p.Unit = ModelUnits.UnitF;
                lm.Localize(p, TransducerCapacitanceName);
                uo = new UserObject(); uo.AffixDDNotRequired = true;
                p.UserObject = uo;
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(TransducerWeightName + channelName, ParameterDataType.Double);
                p.UnitOutput = ModelUnits.Unitg; p.Unit = ModelUnits.Unitg;
                lm.Localize(p, TransducerWeightName);
                uo = new UserObject(); uo.AffixDDNotRequired = true;
                p.UserObject = uo;
                Parameters.Add(p);
                // All three flags share booleanList, so each accepts exactly false and true.
                p = ParameterFactory.CreateScalarParameter(TransducerUsePolarizationVoltageName + channelName, ParameterDataType.Boolean, booleanList);
                lm.Localize(p, TransducerUsePolarizationVoltageName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(TransducerIsFreeFieldName + channelName, ParameterDataType.Boolean, booleanList);
                lm.Localize(p, TransducerIsFreeFieldName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(TransducerIsCCLDPoweredName + channelName, ParameterDataType.Boolean, booleanList);
                lm.Localize(p, TransducerIsCCLDPoweredName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(TransducerPreampSerialNoName + channelName, ParameterDataType.String);
                lm.Localize(p, TransducerPreampSerialNoName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(TransducerDescriptionName + channelName, ParameterDataType.String);
                lm.Localize(p, TransducerDescriptionName);
                Parameters.Add(p);

                // CalibrationTime gets no DefaultValue here, unlike PhaseCalibrationTime further
                // down, which uses it as its display text via the CalibrationTime localization
                // key.
                p = ParameterFactory.CreateScalarParameter(CalibrationTimeName + channelName, ParameterDataType.DateTimeZone);
                lm.Localize(p, CalibrationTimeName);
                Parameters.Add(p);
                // Shares the V/Pa and mV/Pa starting units with the nominal sensitivity, and
                // SetupLoaded rewrites both parameters together from the same sensitivity unit.
                p = ParameterFactory.CreateScalarParameter(CalibrationSensitivityName + channelName, ParameterDataType.Double);
                p.UnitOutput = ModelUnits.UnitmVPerPa; p.Unit = ModelUnits.UnitVPerPa;
                lm.Localize(p, CalibrationSensitivityName);
                // Only this parameter carries a UserObject with IsCalibrationSensitivity set;
                // nominal sensitivity, capacitance and weight get AffixDDNotRequired instead.
                uo = new UserObject(); uo.IsCalibrationSensitivity = true;
                p.UserObject = uo;
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CalibrationPreampSerialNoName + channelName, ParameterDataType.String);
                lm.Localize(p, CalibrationPreampSerialNoName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CalibrationUserName + channelName, ParameterDataType.String);
                lm.Localize(p, CalibrationUserName);
                Parameters.Add(p);
                // Instrument TypeUnknown if no instrument is connected, to stop users disconnecting instrument, creating unknown transducer
                switch (instrumentType)
                {
                    case InstrumentTypes.TypeUnknown:
                    case InstrumentTypes.Type2250:
                    case InstrumentTypes.Type2270:
                        // Type2250, Type2270 and TypeUnknown may choose TopSocket or Direct; the
                        // two Light types below offer TopSocket alone.
                        p = ParameterFactory.CreateScalarParameter(CalibrationInputName + channelName, ParameterDataType.Enum, InputEnum.TopSocket, InputEnum.Direct);
                        break;
                    case InstrumentTypes.Type2250Light:
                    case InstrumentTypes.Type2250MatronLight:
                        p = ParameterFactory.CreateScalarParameter(CalibrationInputName + channelName, ParameterDataType.Enum, InputEnum.TopSocket);
                        break;
                }
                lm.Localize(p, CalibrationInputName);
                Parameters.Add(p);
                // The calibration type list includes the phase types PhaseCheck, PhaseVerify and
                // PhaseCalib alongside Check, External and Internal.
                p = ParameterFactory.CreateScalarParameter(CalibrationTypeName + channelName, ParameterDataType.Enum, PersistentDataCalibrationType.Check,
                    PersistentDataCalibrationType.External, PersistentDataCalibrationType.Internal, 
                    PersistentDataCalibrationType.PhaseCheck, PersistentDataCalibrationType.PhaseVerify, PersistentDataCalibrationType.PhaseCalib);
                lm.Localize(p, CalibrationTypeName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CalibrationCalibratorSerialNoName + channelName, ParameterDataType.String);
                lm.Localize(p, CalibrationCalibratorSerialNoName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CalibrationCommentName + channelName, ParameterDataType.String);
                lm.Localize(p, CalibrationCommentName);
                Parameters.Add(p);
                // Both deviation values use dB as Unit and as UnitOutput, so no scaling applies
                // between the two.
                p = ParameterFactory.CreateScalarParameter(CalibrationDeviationFromInitialName + channelName, ParameterDataType.Double);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB;
                lm.Localize(p, CalibrationDeviationFromInitialName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CalibrationDeviationFromLastName + channelName, ParameterDataType.Double);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB;
                lm.Localize(p, CalibrationDeviationFromLastName);
                Parameters.Add(p);

                // Raises Version from 0 to 1 for the family list and accelerometer type; no
                // savedVersion check in SetupLoaded covers these two parameters.
                Version++;
                p = ParameterFactory.CreateScalarParameter(TransducerFamilyNameList + channelName, ParameterDataType.Enum, FamilyListEnum.Unknown, FamilyListEnum.Accelerometer);
                lm.Localize(p, TransducerFamilyNameList);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(AccelerometerTypeName + channelName, ParameterDataType.Enum,
                                AccelerometerType.Unknown,
                                AccelerometerType.A4397A,
                                AccelerometerType.A4513,
                                AccelerometerType.A4513_001,
                                AccelerometerType.A4513_002,
                                AccelerometerType.A8324,
                                AccelerometerType.A6233C_10,
                                AccelerometerType.A4514,
                                AccelerometerType.A4514_001,
                                AccelerometerType.A4514_002,
                                AccelerometerType.A8341
                                );

                lm.Localize(p, AccelerometerTypeName);
                Parameters.Add(p);

                // Version 2 adds the CIC levels and times, which SetupLoaded resets for any
                // savedVersion below 2.
                Version = 2;
                // Each CIC level passes double.MinValue to the factory and as DefaultValue, so a
                // file saved before version 2 loads with double.MinValue in every level; Unit is
                // dB100 and UnitOutput is dB.
                p = ParameterFactory.CreateScalarParameter(CICReferenceLevelName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICReferenceLevelName);
                Parameters.Add(p);
                // A fresh DateTimeZone instance is created for the factory argument and another
                // for DefaultValue, so the two do not share an object.
                p = ParameterFactory.CreateScalarParameter(CICReferenceTimeZoneName + channelName, ParameterDataType.DateTimeZone, new DateTimeZone());
                p.DefaultValue = new DateTimeZone();
                lm.Localize(p, CICReferenceTimeZoneName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CICTimeZoneName + channelName, ParameterDataType.DateTimeZone, new DateTimeZone());
                p.DefaultValue = new DateTimeZone();
                lm.Localize(p, CICTimeZoneName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CICMeasLevelName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICMeasLevelName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CICBackgroundLevelBeforeName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICBackgroundLevelBeforeName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CICBackgroundLevelAfterName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICBackgroundLevelAfterName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CICGeneratorLevelName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICGeneratorLevelName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(CICLevelName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICLevelName);
                Parameters.Add(p);

                // Version 3 block. In SetupLoaded, the deviation and status defaults are filled in
                // under the savedVersion < 2 check together with the version 2 levels.
                Version = 3;
                p = ParameterFactory.CreateScalarParameter(CICDeviationFromReferenceName + channelName, ParameterDataType.Double, double.MinValue);
                p.UnitOutput = ModelUnits.UnitdB; p.Unit = ModelUnits.UnitdB100;
                p.DefaultValue = double.MinValue;
                lm.Localize(p, CICDeviationFromReferenceName);
                Parameters.Add(p);
                // Status defaults to Undefined, which is the value SetupLoaded writes for files
                // saved before version 2.
                p = ParameterFactory.CreateScalarParameter(CICStatusName + channelName, ParameterDataType.Enum,
                    CICStatusInformation.Success,
                    CICStatusInformation.BackgroundNoiseTooHigh,
                    CICStatusInformation.DeviationFromReference,
                    CICStatusInformation.DeviationFromReferenceTolerance,
                    CICStatusInformation.Undefined,
                    CICStatusInformation.ReferenceUndefined);
                p.DefaultValue = CICStatusInformation.Undefined;
                lm.Localize(p, CICStatusName);
                Parameters.Add(p);

                // Version 4 adds MicrophonePart, which is reset to NonePart for any savedVersion
                // below 4.
                Version = 4;
                p = ParameterFactory.CreateScalarParameter(MicrophonePartName + channelName, ParameterDataType.Enum,
                    MicrophonePartType.NonePart, MicrophonePartType.Part1, MicrophonePartType.Part2);
                p.DefaultValue = MicrophonePartType.NonePart;
                lm.Localize(p, MicrophonePartName);
                Parameters.Add(p);

                // Version 5 adds the two residual intensity indices and the two phase corrections;
                // SetupLoaded resets all four together for savedVersion below 5.
                Version = 5;
                // Created with CreateParameter rather than CreateScalarParameter, as an Int16
                // parameter; its default comes from a constant of
                // PersistentDataMicrophonePartTransducer.
                p = ParameterFactory.CreateParameter(PressureResidualIntensityIndexOctavesName + channelName,
                    ParameterDataType.Int16, 1, true);
                p.DefaultValue = PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexOctaves6mm;
                lm.Localize(p, PressureResidualIntensityIndexOctavesName);
                Parameters.Add(p);
                p = ParameterFactory.CreateParameter(PressureResidualIntensityIndexThirdOctaveName + channelName,
                    ParameterDataType.Int16, 1, true);
                p.DefaultValue = PersistentDataMicrophonePartTransducer.PressureResidualIntensityIndexThirdOctave6mm;
                lm.Localize(p, PressureResidualIntensityIndexThirdOctaveName);
                Parameters.Add(p);

                // Both phase corrections start at 0, which is also the value they take when a file
                // older than version 5 is loaded.
                p = ParameterFactory.CreateScalarParameter(AcousticPhaseCorrectionHFName + channelName, ParameterDataType.Double, 0);
                p.DefaultValue = 0;
                lm.Localize(p, AcousticPhaseCorrectionHFName);
                Parameters.Add(p);
                p = ParameterFactory.CreateScalarParameter(AcousticPhaseCorrectionLFName + channelName, ParameterDataType.Double, 0);
                p.DefaultValue = 0;
                lm.Localize(p, AcousticPhaseCorrectionLFName);
                Parameters.Add(p);

                // Version 6 adds PhaseCalibrationTime, whose default is an empty DateTimeZone
                // written by SetupLoaded for savedVersion below 6.
                Version = 6;
                p = ParameterFactory.CreateScalarParameter(PhaseCalibrationTimeName + channelName, ParameterDataType.DateTimeZone);
                p.DefaultValue = new DateTimeZone();
                lm.Localize(p, CalibrationTimeName); // Same localization as CalibrationTime
                Parameters.Add(p);

                // Version 7 adds IsCalibrated with no DefaultValue, so SetupLoaded writes a
                // literal false for older files instead of copying a default.
                Version = 7;
                p = ParameterFactory.CreateScalarParameter(IsCalibratedName + channelName, ParameterDataType.Boolean, booleanList);
                lm.Localize(p, IsCalibratedName);
                Parameters.Add(p);
            }
        }
        /// <summary>
        /// Undoes the automatic localization for every parameter, deriving each one's key from its
        /// name in the same way the constructor chose it.
        /// </summary>
        public override void RemoveAutoLocalization()
        {
            // The count is read once before the loop, so the loop covers exactly the parameters
            // present when the call starts.
            int c = Parameters.Count;
            for (int i = 0; i < c; i++)
            {
                IParameter p = Parameters[i];
                // Removes every occurrence of the Ch2 suffix to recover the bare constant; for a
                // Ch2 parameter named CICLevel plus that suffix, name becomes CICLevel and matches
                // the key used in the constructor.
                string name = p.Name.Replace(Model.ChannelName(TChannels.Ch2), "");
                // PhaseCalibrationTime was localized with the CalibrationTime key, so its removal
                // must use that key as well or the call would not match the one that was made.
                if (name == PhaseCalibrationTimeName)
                    lm.RemoveAutoLocalization(p, CalibrationTimeName);
                else
                    lm.RemoveAutoLocalization(p, name);
            }
        }
        /// <summary>
        /// Convenience constructor that always builds the group with validation on, so TransducerId
        /// is created with transducerIdList.
        /// </summary>
        public TransducerParameterGroup(ILocalizationManager lm, InstrumentTypes instrumentType, TChannels channel)
            : this(lm, true, instrumentType, channel)
        {
        }
        /// <summary>
        /// Called with the version of the stored data; it first restores the units of both
        /// sensitivities from the loaded sensitivity unit, then resets to their defaults any
        /// parameters from blocks newer than savedVersion.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
            // All three lookups add channelName, so the group for each channel reads only its own
            // parameters.
            IParameter sens = Parameters[TransducerSensitivityUnitName + channelName];
            IParameter nominalSensitivity = Parameters[TransducerNominalSensitivityName + channelName];
            IParameter calibrationSensitivity = Parameters[CalibrationSensitivityName + channelName];
            // Units are cleared before the switch, so a unit value without a case, such as C_ms2,
            // leaves both sensitivities with no Unit or UnitOutput instead of keeping the old
            // ones.
            nominalSensitivity.Unit = null;
            nominalSensitivity.UnitOutput = null;
            calibrationSensitivity.Unit = null;
            calibrationSensitivity.UnitOutput = null;
            // For example, with V_ms2 stored, both sensitivities get a V per m/s² Unit and an mV
            // per m/s² UnitOutput; with V_V, Unit and UnitOutput are the same V/V unit.
            switch ((SensitivityUnitEnum)sens.Value)
            {
                case SensitivityUnitEnum.V_Pa:
                    nominalSensitivity.Unit = ModelUnits.UnitVPerPa;
                    nominalSensitivity.UnitOutput = ModelUnits.UnitmVPerPa;
                    calibrationSensitivity.Unit = ModelUnits.UnitVPerPa;
                    calibrationSensitivity.UnitOutput = ModelUnits.UnitmVPerPa;
                    break;
                case SensitivityUnitEnum.V_ms2:
                    nominalSensitivity.Unit = ModelUnits.UnitVPermPers2;
                    nominalSensitivity.UnitOutput = ModelUnits.UnitmVPermPers2;
                    calibrationSensitivity.Unit = ModelUnits.UnitVPermPers2;
                    calibrationSensitivity.UnitOutput = ModelUnits.UnitmVPermPers2;
                    break;
                case SensitivityUnitEnum.V_V:
                    nominalSensitivity.Unit = ModelUnits.UnitVPerV;
                    nominalSensitivity.UnitOutput = ModelUnits.UnitVPerV;
                    calibrationSensitivity.Unit = ModelUnits.UnitVPerV;
                    calibrationSensitivity.UnitOutput = ModelUnits.UnitVPerV;
                    break;
            }

            // if loading parameters from an older version, use default values where they do not exist
            if (savedVersion < 2)
            {
                // Each reset copies the parameter's own DefaultValue into Value, so the defaults
                // set in the constructor decide what older files load with.
                Parameters[CICReferenceLevelName + channelName].Value = Parameters[CICReferenceLevelName + channelName].DefaultValue;
                Parameters[CICReferenceTimeZoneName + channelName].Value = Parameters[CICReferenceTimeZoneName + channelName].DefaultValue;
                Parameters[CICTimeZoneName + channelName].Value = Parameters[CICTimeZoneName + channelName].DefaultValue;
                Parameters[CICMeasLevelName + channelName].Value = Parameters[CICMeasLevelName + channelName].DefaultValue;
                Parameters[CICBackgroundLevelBeforeName + channelName].Value = Parameters[CICBackgroundLevelBeforeName + channelName].DefaultValue;
                Parameters[CICBackgroundLevelAfterName + channelName].Value = Parameters[CICBackgroundLevelAfterName + channelName].DefaultValue;
                Parameters[CICGeneratorLevelName + channelName].Value = Parameters[CICGeneratorLevelName + channelName].DefaultValue;
                Parameters[CICLevelName + channelName].Value = Parameters[CICLevelName + channelName].DefaultValue;
                Parameters[CICDeviationFromReferenceName + channelName].Value = Parameters[CICDeviationFromReferenceName + channelName].DefaultValue;
                Parameters[CICStatusName + channelName].Value = Parameters[CICStatusName + channelName].DefaultValue;
            }
            // The checks are independent and cumulative: a file saved at version 3 skips the CIC
            // reset but gets MicrophonePart, the version 5 values, PhaseCalibrationTime and
            // IsCalibrated reset, while a version 7 file only has its units restored.
            if (savedVersion < 4)
            {
                Parameters[MicrophonePartName + channelName].Value = Parameters[MicrophonePartName + channelName].DefaultValue;
            }
            if (savedVersion < 5)
            {
                Parameters[AcousticPhaseCorrectionHFName + channelName].Value = Parameters[AcousticPhaseCorrectionHFName + channelName].DefaultValue;
                Parameters[AcousticPhaseCorrectionLFName + channelName].Value = Parameters[AcousticPhaseCorrectionLFName + channelName].DefaultValue;
                Parameters[PressureResidualIntensityIndexOctavesName + channelName].Value = Parameters[PressureResidualIntensityIndexOctavesName + channelName].DefaultValue;
                Parameters[PressureResidualIntensityIndexThirdOctaveName + channelName].Value = Parameters[PressureResidualIntensityIndexThirdOctaveName + channelName].DefaultValue;
            }
            if (savedVersion < 6)
            {
                Parameters[PhaseCalibrationTimeName + channelName].Value = Parameters[PhaseCalibrationTimeName + channelName].DefaultValue;
            }
            if (savedVersion < 7)
            {
                // False is written directly because IsCalibrated has no DefaultValue set in the
                // constructor.
                Parameters[IsCalibratedName + channelName].Value = false;
            }
        }

        /// <summary>
        /// Runs only when the object is finalized, passing false so that Dispose is called with
        /// disposing set to false.
        /// </summary>
        ~TransducerParameterGroup()
        {
            Dispose(false);
        }
    }
}
