/*
 * Builds the descriptions of the values that SIModel saves with each segment.
 * CreateSaveParametersSI adds every parameter it builds to both parameters and outputParameters,
 * so each is a model parameter and an output at once. Plain values go through
 * CreateAddSimpleOutputParameter. Enum, level and spacer parameters are built by hand in the same
 * order each time: create with ParameterFactory, localize with the parameter's own name as key,
 * set defaults, then add to both collections. CreateNoSaveParameters fills the same two
 * collections, first with the BasicEnvModel set and then with the extra ones.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class SIModel
    {
        /// <summary>
        /// The new modifier hides an inherited static member of the same name, so callers going
        /// through the base type reach that member, not this one.
        /// </summary>
        public new static void CreateSaveParametersSI(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Holds whichever parameter was created last, so a setting can be adjusted right after
            // its creation call, as the TimeSpan undefined value below shows.
            IParameter parameter = null;
            object[] allowedValues;
            // Kept apart from parameter because these hand-built parameters get several settings,
            // including a BasicEnvUserObject tied to their name.
            IParameter fullScaleLevel, maxInputLevel, fullScaleLevelCh1, maxInputLevelCh1, spacer;
            #region Output parameters	

            // The first four calls pass 1 as the numeric argument and the later ones pass 0; the
            // two units follow, with null where the value has no unit.
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "PressureCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "IntensityCPBLZeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ResidualPIIndexCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ScanDifferenceCPB", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ScanDifferenceA", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ScanDifferenceZ", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ElapsedTimeScan1", 0, ParameterDataType.TimeSpan, ModelUnits.UnitSecond, null);
            // parameter still refers to ElapsedTimeScan1 here, so TimeSpan.Zero becomes that
            // parameter's undefined value and no other parameter's.
            parameter.UndefinedValue = TimeSpan.Zero;
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "OLpct", 0, ParameterDataType.Int16, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "MomentaryUnderrange", 0, ParameterDataType.Boolean, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentStatus", 0, ParameterDataType.Int16, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentAmbientTemperature", 0, ParameterDataType.Double, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentAmbientPressure", 0, ParameterDataType.Int32, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducerPreampSerialNo", 0, ParameterDataType.String, null, null);

            // An enum parameter only accepts the values listed here, so an enum member left out of
            // this array cannot be stored in the parameter.
            allowedValues = new object[]
            {
                SensitivityUnitEnum.Unknown,
                SensitivityUnitEnum.V_ms2,
                SensitivityUnitEnum.V_Pa,
                SensitivityUnitEnum.V_V,
                SensitivityUnitEnum.C_ms2
            };
            // Built by hand rather than through the helper because an enum parameter needs its
            // allowed values; Unknown is the default, and it is also in the list.
            parameter = ParameterFactory.CreateScalarParameter("SegmentTransducerSensitivityUnit", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = SensitivityUnitEnum.Unknown;
            parameters.Add(parameter);
            // Adding to both collections matches what the helper does for the simple parameters
            // above.
            outputParameters.Add(parameter);

            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer1Used", 0, ParameterDataType.String, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer1PressureCalibrationTime", 0, ParameterDataType.DateTime, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer1PhaseCalibrationTime", 0, ParameterDataType.DateTime, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer1CalibrationSensitivity", 0, ParameterDataType.Double, null, null);

            // The first of two identical calibration type lists; each channel parameter gets its
            // own array instance, so editing one list leaves the other channel unchanged.
            allowedValues = new object[]
            {
                PersistentDataCalibrationType.Unknown,
                PersistentDataCalibrationType.Check,
                PersistentDataCalibrationType.Internal,
                PersistentDataCalibrationType.External,
                PersistentDataCalibrationType.PhaseVerify,
                PersistentDataCalibrationType.PhaseCalib,
                PersistentDataCalibrationType.PhaseCheck
            };
            // Unknown is the default, so a segment with no recorded calibration still holds a
            // value from the allowed list.
            parameter = ParameterFactory.CreateScalarParameter("SegmentCalibrationTypeCh1", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = PersistentDataCalibrationType.Unknown;
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer2Used", 0, ParameterDataType.String, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer2PressureCalibrationTime", 0, ParameterDataType.DateTime, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer2PhaseCalibrationTime", 0, ParameterDataType.DateTime, null, null);
            parameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SegmentTransducer2CalibrationSensitivity", 0, ParameterDataType.Double, null, null);

            // Same seven calibration types as the first channel, in the same order.
            allowedValues = new object[]
            {
                PersistentDataCalibrationType.Unknown,
                PersistentDataCalibrationType.Check,
                PersistentDataCalibrationType.Internal,
                PersistentDataCalibrationType.External,
                PersistentDataCalibrationType.PhaseVerify,
                PersistentDataCalibrationType.PhaseCalib,
                PersistentDataCalibrationType.PhaseCheck
            };
            parameter = ParameterFactory.CreateScalarParameter("SegmentCalibrationTypeCh2", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = PersistentDataCalibrationType.Unknown;
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            // FullScaleLevel starts at 140 dB and reports 125 as its undefined value; Validating
            // is off and AlwaysUpdate is on.
            fullScaleLevel = ParameterFactory.CreateScalarParameter("FullScaleLevel", ParameterDataType.Double);
            fullScaleLevel.Value = 140d;
            fullScaleLevel.UnitOutput = ModelUnits.UnitdB;
            // The UserObject must be assigned before the next statement, which casts it back to
            // UserObject and attaches a BasicEnvUserObject built from the parameter's name.
            fullScaleLevel.UserObject = new UserObject();
            fullScaleLevel.Validating = false;
            fullScaleLevel.UndefinedValue = 125d;
            fullScaleLevel.AlwaysUpdate = true;
            ((UserObject)fullScaleLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(fullScaleLevel.Name);
            if (model != null)
            {
                // Localization is keyed by the parameter name, as with every other parameter in
                // this method.
                model.Localization.Localize(fullScaleLevel, fullScaleLevel.Name);
            }
            parameters.Add(fullScaleLevel);
            outputParameters.Add(fullScaleLevel);

            // Unlike FullScaleLevel, MaxInputLevel gets no starting Value and no AlwaysUpdate
            // flag, and its undefined value is 150 rather than 125.
            maxInputLevel = ParameterFactory.CreateScalarParameter("MaxInputLevel", ParameterDataType.Double);
            maxInputLevel.Unit = ModelUnits.UnitdB;
            maxInputLevel.UnitOutput = ModelUnits.UnitdB;
            maxInputLevel.UserObject = new UserObject();
            maxInputLevel.Validating = false;
            maxInputLevel.UndefinedValue = 150d;
            ((UserObject)maxInputLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel.Name);
            if (model != null)
            {
                model.Localization.Localize(maxInputLevel, maxInputLevel.Name);
            }
            parameters.Add(maxInputLevel);
            outputParameters.Add(maxInputLevel);

            // The name is the base name plus Model.ChannelName(TChannels.Ch2), giving a
            // second-channel copy of FullScaleLevel with the same 140 start value and 125
            // undefined value.
            fullScaleLevelCh1 = ParameterFactory.CreateScalarParameter("FullScaleLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            fullScaleLevelCh1.Value = 140d;
            fullScaleLevelCh1.UnitOutput = ModelUnits.UnitdB;
            fullScaleLevelCh1.UserObject = new UserObject();
            fullScaleLevelCh1.Validating = false;
            fullScaleLevelCh1.UndefinedValue = 125d;
            fullScaleLevelCh1.AlwaysUpdate = true;
            ((UserObject)fullScaleLevelCh1.UserObject).SpecificUserObject = new BasicEnvUserObject(fullScaleLevelCh1.Name);
            if (model != null)
            {
                model.Localization.Localize(fullScaleLevelCh1, fullScaleLevelCh1.Name);
            }
            parameters.Add(fullScaleLevelCh1);
            outputParameters.Add(fullScaleLevelCh1);

            // Named the same way as the full-scale parameter above, with the Ch2 channel name
            // appended.
            maxInputLevelCh1 = ParameterFactory.CreateScalarParameter("MaxInputLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            maxInputLevelCh1.Unit = ModelUnits.UnitdB;
            maxInputLevelCh1.UnitOutput = ModelUnits.UnitdB;
            maxInputLevelCh1.UserObject = new UserObject();
            maxInputLevelCh1.Validating = false;
            // The undefined value here is 140, where the first-channel MaxInputLevel uses 150.
            maxInputLevelCh1.UndefinedValue = 140d;
            ((UserObject)maxInputLevelCh1.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevelCh1.Name);
            if (model != null)
            {
                model.Localization.Localize(maxInputLevelCh1, maxInputLevelCh1.Name);
            }
            parameters.Add(maxInputLevelCh1);
            outputParameters.Add(maxInputLevelCh1);

            // Range setting has only two allowed values, and High is the default for both
            // channels.
            allowedValues = new object[] { RangeSetting.High, RangeSetting.Low };
            parameter = ParameterFactory.CreateScalarParameter("SegmentRangeSettingCh1", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = RangeSetting.High;
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            // A separate array with the same two values, for the second channel.
            allowedValues = new object[] { RangeSetting.High, RangeSetting.Low };
            parameter = ParameterFactory.CreateScalarParameter("SegmentRangeSettingCh2", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = RangeSetting.High;
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            // The windscreen correction list starts with NoCorrection, which is also the default,
            // so a segment without a correction keeps a valid allowed value.
            allowedValues = new object[]
            {
                WindScreenCorrection.NoCorrection,
                WindScreenCorrection.UA0237,
                WindScreenCorrection.UA0781,
                WindScreenCorrection.UA1070,
                WindScreenCorrection.UA1404,
                WindScreenCorrection.UA1650,
                WindScreenCorrection.UA1679
            };
            parameter = ParameterFactory.CreateScalarParameter("SegmentWindscreenCorrectionCh1", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = WindScreenCorrection.NoCorrection;
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            // Same seven entries as the first-channel list, in the same order, kept as a separate
            // array.
            allowedValues = new object[]
            {
                WindScreenCorrection.NoCorrection,
                WindScreenCorrection.UA0237,
                WindScreenCorrection.UA0781,
                WindScreenCorrection.UA1070,
                WindScreenCorrection.UA1404,
                WindScreenCorrection.UA1650,
                WindScreenCorrection.UA1679
            };
            parameter = ParameterFactory.CreateScalarParameter("SegmentWindscreenCorrectionCh2", ParameterDataType.Enum, allowedValues);
            model.Localization.Localize(parameter, parameter.Name);
            parameter.Enabled = true;
            parameter.DefaultValue = WindScreenCorrection.NoCorrection;
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            // The spacer is a plain Double, with metres as its stored unit and millimetres as its
            // output unit.
            spacer = ParameterFactory.CreateScalarParameter("SegmentSpacer", ParameterDataType.Double);
            spacer.Unit = ModelUnits.Unitm;
            spacer.UnitOutput = ModelUnits.UnitMilliMeter;
            // Unlike the enum parameters, no Enabled flag or DefaultValue is set here before the
            // parameter is added.
            model.Localization.Localize(spacer, spacer.Name);
            parameters.Add(spacer);
            outputParameters.Add(spacer);

            #endregion
        }

        /// <summary>
        /// Not marked new, so it adds a second layer of parameters that are not saved on top of the
        /// shared BasicEnvModel set.
        /// </summary>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Runs first, so the BasicEnvModel parameters are already in both collections when the
            // extra parameters are added.
            BasicEnvModel.CreateNoSaveParameters(model, parameters, outputParameters);
            // Adds the extra parameters to the same two collections after the base set.
            CreateExtraNoSaveParameters(model, parameters, outputParameters);
        }
    }
}
