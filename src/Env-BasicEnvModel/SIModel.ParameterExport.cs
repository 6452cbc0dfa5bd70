/*
 * Splits the model's output parameters into export parameters for the sound-intensity template and
 * handles a few model lifecycle hooks. Each public static export method appends a fixed, ordered
 * selection of output parameters to exportParameters. Scalar parameters are added as they stand.
 * Interleaved ones go through CreateParametersSIBroadBand or CreateParametersSICpb, which build
 * separate value, direction and status parameters from one Int16 array: broadband inputs hold one
 * value and one flag word, and CPB inputs hold a block of band values followed by an equally long
 * block of flag words, with the length taken from an axis descriptor. The instance members refuse
 * Save during a recording when autosave is on, and release the total-surface object, the
 * measurement machine and the template parameter groups on disposal.
 */
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class SIModel : BasicEnvModel, IBasicEnvTemplateModel
    {
        #region DLL methods

        /// <summary>
        /// Parameters to be exported/Broad band parameters
        /// </summary>
        // Creates split parameters from interleaved outputparameters
        public static void BBParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // time spans
            exportParameters.Add(outputParameters["StartDateTime"]);
            // Entries are appended in the order written here and exportParameters is not cleared
            // first, so the export layout follows this sequence; scalar entries are the same
            // IParameter objects fetched from outputParameters.
            exportParameters.Add(outputParameters["StopDateTime"]);
            exportParameters.Add(outputParameters["ElapsedTime"]);
            exportParameters.Add(outputParameters["OLpct"]);
            exportParameters.Add(outputParameters["PersistentOverload"]);

            // sound pressure short primitives
            exportParameters.Add(outputParameters["PressureLZeq"]);
            exportParameters.Add(outputParameters["PressureLAeq"]);

            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Each split call rebinds the three shared locals, so the value and direction must be
            // added before the next call overwrites them.
            CreateParametersSIBroadBand(model, outputParameters["IntensityLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["IntensityLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // intensity index parameters
            CreateParametersSIBroadBand(model, outputParameters["PIIndexLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);
            CreateParametersSIBroadBand(model, outputParameters["PIIndexLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // sound power parameters
            CreateParametersSIBroadBand(model, outputParameters["SoundPowerLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["SoundPowerLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["ScanDifferenceZ"]);
            exportParameters.Add(outputParameters["ScanDifferenceA"]);
            exportParameters.Add(outputParameters["SegmentStatusZ"]);
            exportParameters.Add(outputParameters["SegmentStatusA"]);

        }

        /// <summary>
        /// Parameters to be exported/cpb pressure parameters
        /// </summary>
        // Creates split parameters from interleaved outputparameters
        public static void PressureParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound pressure longer parameters
            exportParameters.Add(outputParameters["PressureCPBLZeq"]);
            // Both CPB pressure parameters are passed through unsplit, unlike the CPB intensity,
            // power and index exporters.
            exportParameters.Add(outputParameters["PressureCPBLAeq"]);
        }

        /// <summary>
        /// Parameters to be exported/cpb intensity parameters
        /// </summary>
        // Creates split parameters from interleaved outputparameters
        public static void IntensityParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // CPB inputs go through CreateParametersSICpb, which yields band-indexed arrays sized
            // by the input's axis descriptor instead of single values.
            CreateParametersSICpb(model, outputParameters["IntensityCPBLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // For LAeq, the value and the direction are exported here.
            CreateParametersSICpb(model, outputParameters["IntensityCPBLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["ScanDifferenceCPB"]);

        }


        /// <summary>
        /// Parameters to be exported/cpb sound power parameters
        /// </summary>
        // Creates split parameters from interleaved outputparameters
        public static void SoundPowerParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Same value-and-direction split as the CPB intensity exporter, followed by
            // SegmentStatusCPB added whole.
            CreateParametersSICpb(model, outputParameters["SoundPowerCPBLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSICpb(model, outputParameters["SoundPowerCPBLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["SegmentStatusCPB"]);

        }

        /// <summary>
        /// Parameters to be exported/cpb index parameters
        /// </summary>
        // Creates split parameters from interleaved Outputparameters
        public static void IndexParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Only the Leq index is split at CPB level; DynamicCapabilityCPB is then added whole,
            // whereas the surface and total index exporters pass their dynamic capability through
            // the value-only overload.
            CreateParametersSICpb(model, outputParameters["PIIndexCPBLeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["DynamicCapabilityCPB"]);
        }

        /// <summary>
        /// Parameters to be exported/calibration parameters
        /// </summary>
        // Creates split parameters from interleaved Outputparameters
        public static void CalibrationParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // odds & ends
            exportParameters.Add(outputParameters["SegmentAmbientTemperature"]);
            // Calibration and setup parameters are copied across with no transformation, grouped
            // as common settings, channel 1, channel 2, then range, windscreen and spacer
            // settings; this grouping fixes their export order.
            exportParameters.Add(outputParameters["SegmentAmbientPressure"]);
            exportParameters.Add(outputParameters["SegmentTransducerPreampSerialNo"]);
            exportParameters.Add(outputParameters["SegmentTransducerSensitivityUnit"]);

            // transducer 1
            exportParameters.Add(outputParameters["SegmentTransducer1Used"]);
            exportParameters.Add(outputParameters["SegmentTransducer1PressureCalibrationTime"]);
            exportParameters.Add(outputParameters["SegmentTransducer1PhaseCalibrationTime"]);
            exportParameters.Add(outputParameters["SegmentTransducer1CalibrationSensitivity"]);
            exportParameters.Add(outputParameters["SegmentCalibrationTypeCh1"]);

            // transducer 2
            exportParameters.Add(outputParameters["SegmentTransducer2Used"]);
            exportParameters.Add(outputParameters["SegmentTransducer2PressureCalibrationTime"]);
            exportParameters.Add(outputParameters["SegmentTransducer2PhaseCalibrationTime"]);
            exportParameters.Add(outputParameters["SegmentTransducer2CalibrationSensitivity"]);
            exportParameters.Add(outputParameters["SegmentCalibrationTypeCh2"]);

            // the rest
            exportParameters.Add(outputParameters["SegmentRangeSettingCh1"]);
            exportParameters.Add(outputParameters["SegmentRangeSettingCh2"]);
            exportParameters.Add(outputParameters["SegmentWindscreenCorrectionCh1"]);
            exportParameters.Add(outputParameters["SegmentWindscreenCorrectionCh2"]);
            exportParameters.Add(outputParameters["SegmentSpacer"]);
        }

        #region Templatetypes Surface

        /// <summary>
        /// Parameters to be exported/Broad band Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in surface measurements
        public static void SurfaceBBParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;

            // sound pressure short primitives
            exportParameters.Add(outputParameters["PressureSurfaceLZeq"]);
            exportParameters.Add(outputParameters["PressureSurfaceLAeq"]);

            // Surface export follows the broadband segment export with surface names, but orders
            // the groups intensity, sound power, index, and puts LZeq before LAeq within the index
            // group.
            CreateParametersSIBroadBand(model, outputParameters["IntensitySurfaceLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["IntensitySurfaceLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // sound power parameters
            CreateParametersSIBroadBand(model, outputParameters["SoundPowerSurfaceLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["SoundPowerSurfaceLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // intensity index parameters
            CreateParametersSIBroadBand(model, outputParameters["PIIndexSurfaceLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["PIIndexSurfaceLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["SurfaceStatusZ"]);
            exportParameters.Add(outputParameters["SurfaceStatusA"]);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Surface pressure Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in surface measurements
        public static void SurfacePressureParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound pressure longer parameters
            exportParameters.Add(outputParameters["PressureSurfaceCPBLZeq"]);
            exportParameters.Add(outputParameters["PressureSurfaceCPBLAeq"]);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Surface intensity Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in surface measurements
        public static void SurfaceIntensityParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Both surface intensity spectra get the CPB split, so each yields band arrays for
            // value and direction.
            CreateParametersSICpb(model, outputParameters["IntensitySurfaceCPBLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSICpb(model, outputParameters["IntensitySurfaceCPBLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Surface sound power Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in surface measurements
        public static void SurfaceSoundPowerParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound power parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Same CPB split for surface sound power, then SurfaceStatusCPB is added whole.
            CreateParametersSICpb(model, outputParameters["SoundPowerSurfaceCPBLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSICpb(model, outputParameters["SoundPowerSurfaceCPBLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["SurfaceStatusCPB"]);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Surface index Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in surface measurements
        public static void SurfaceIndexParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // The index goes through the full three-way split, while the dynamic capability below
            // uses the one-output overload, which copies only the first axis.Count entries into a
            // Value parameter and derives no direction or status.
            CreateParametersSICpb(model, outputParameters["PIIndexSurfaceCPBLeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            CreateParametersSICpb(model, outputParameters["DynamicCapabilitySurfaceCPB"], out valueParameter);
            exportParameters.Add(valueParameter);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Total Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in total measurements
        public static void TotalBBParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;

            // sound pressure short primitives
            exportParameters.Add(outputParameters["PressureAllLZeq"]);
            exportParameters.Add(outputParameters["PressureAllLAeq"]);

            // Total export uses the surface layout with All names; FieldNonUniformityA is added
            // ahead of the two status parameters.
            CreateParametersSIBroadBand(model, outputParameters["IntensityAllLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["IntensityAllLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // sound power parameters
            CreateParametersSIBroadBand(model, outputParameters["SoundPowerAllLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["SoundPowerAllLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // intensity index parameters
            CreateParametersSIBroadBand(model, outputParameters["PIIndexAllLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSIBroadBand(model, outputParameters["PIIndexAllLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["FieldNonUniformityA"]);
            exportParameters.Add(outputParameters["TotalStatusZ"]);
            exportParameters.Add(outputParameters["TotalStatusA"]);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Total Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in total measurements
        public static void TotalPressureParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound pressure longer parameters
            exportParameters.Add(outputParameters["PressureAllCPBLZeq"]);
            exportParameters.Add(outputParameters["PressureAllCPBLAeq"]);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Total Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in total measurements
        public static void TotalIntensityParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Total intensity spectra use the CPB split; no status parameter is added in this
            // exporter.
            CreateParametersSICpb(model, outputParameters["IntensityAllCPBLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSICpb(model, outputParameters["IntensityAllCPBLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);
        }
        /// <summary>
        /// Parameters to be exported/Broad band Total Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in total measurements
        public static void TotalSoundPowerParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound power parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // Same CPB split for total sound power, followed by TotalStatusCPB added whole.
            CreateParametersSICpb(model, outputParameters["SoundPowerAllCPBLZeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            CreateParametersSICpb(model, outputParameters["SoundPowerAllCPBLAeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other parameters
            exportParameters.Add(outputParameters["TotalStatusCPB"]);
        }

        /// <summary>
        /// Parameters to be exported/Broad band Total Parameters
        /// </summary>
        // Creates a number of split parameters from interleaved outputparameters in total measurements
        public static void TotalIndexParameterExport(IModel model, IParameterCollection outputParameters, IParameterCollection exportParameters)
        {
            // sound intensity parameters
            IParameter valueParameter, directionParameter, statusParameter;
            // The total index is split like the surface index, and its dynamic capability also
            // goes through the value-only overload.
            CreateParametersSICpb(model, outputParameters["PIIndexAllCPBLeq"], out valueParameter, out directionParameter, out statusParameter);
            exportParameters.Add(valueParameter);
            exportParameters.Add(directionParameter);

            // other dynamic capability
            CreateParametersSICpb(model, outputParameters["DynamicCapabilityAllCPB"], out valueParameter);
            // After the value-only dynamic capability, three more CPB parameters are appended
            // unsplit.
            exportParameters.Add(valueParameter);
            // other parameters
            exportParameters.Add(outputParameters["ExtNoiseCPB"]);
            exportParameters.Add(outputParameters["ConvergenceIndexCPB"]);
            exportParameters.Add(outputParameters["FieldNonUniformityCPB"]);
        }

        #endregion

        /// <summary>
        /// Splits a broadband interleaved parameter, whose Value is an Int16 array with the value
        /// at index 0 and a flag word at index 1, into three scalar Int16 parameters named after
        /// the input plus Value, Direction and Status. Example: IntensityLZeq holding {5230,
        /// 0x1005} yields IntensityLZeqValue 5230, IntensityLZeqDirection -1 and
        /// IntensityLZeqStatus 0x0005.
        /// </summary>
        private static void CreateParametersSIBroadBand(IModel model, IParameter outputParameter, out IParameter valueParameter, out IParameter directionParameter, out IParameter statusParameter)
        {
            // The input name is the prefix for all three new names, so distinct inputs give
            // distinct export names.
            string parName = outputParameter.Name;

            // .Value parameter, multichannel:
            valueParameter = ParameterFactory.CreateParameter(parName + "Value", ParameterDataType.Int16, 0, true);
            // The raw Int16 is stored unchanged with Unit UnitdB100 and UnitOutput UnitdB, leaving
            // any scaling to the unit settings rather than to this code.
            valueParameter.Unit = ModelUnits.UnitdB100;
            valueParameter.UnitOutput = ModelUnits.UnitdB;
            // Localization is skipped with a null model; the direction and status LocalNames below
            // are then built from whatever LocalName the value parameter already has.
            if (model != null) model.Localization.Localize(valueParameter, parName);
            // Validating is switched off before the value is assigned, so the assignment below
            // runs with it false.
            valueParameter.Validating = false;
            // Throws InvalidCastException if Value is not an Int16 array, NullReferenceException
            // if it is null, and IndexOutOfRangeException if it is empty.
            valueParameter.ValueInt16 = ((Int16[])outputParameter.Value)[0];
            // .Direction parameter, multichannel:
            directionParameter = ParameterFactory.CreateParameter(parName + "Direction", ParameterDataType.Int16, 0, true);
            // The direction LocalName is derived from the value's, so a localized name X gives
            // XDirection.
            directionParameter.LocalName = valueParameter.LocalName + "Direction";
            // Only bit 0x1000 of the flag word at index 1 decides the direction: clear gives 1,
            // set gives -1, whatever the other bits hold.
            directionParameter.Validating = false;
            // translate to direction 1 or -1
            directionParameter.ValueInt16 = (((((Int16[])outputParameter.Value)[1] & 0x1000) == 0) ?
                ((short)1) : ((short)(-1)));
            // .Status parameter, multichannel:
            statusParameter = ParameterFactory.CreateParameter(parName + "Status", ParameterDataType.Int16, 0, true);
            statusParameter.LocalName = valueParameter.LocalName + "Status";
            // Status keeps every bit of the flag word except 0x1000, so 0x1005 becomes 0x0005; a
            // negative word such as -1 is sign-extended, masked to 0xEFFF and, in the default
            // unchecked context, cast back to -4097, so the high bit survives.
            statusParameter.Validating = false;
            // get rid of direction and power normal from status
            statusParameter.ValueInt16 = ((Int16)(((Int16[])outputParameter.Value)[1] & 0xEFFF));
        }
        /// <summary>
        /// Creates three cpb output parameters based on the interleaved cpb output parameter
        /// One parameter is created to hold the value, one to hold the direction and one to hold the status
        /// </summary>
        private static void CreateParametersSICpb(IModel model, IParameter outputParameter, out IParameter valueParameter, out IParameter directionParameter, out IParameter statusParameter)
        {
            // The input must be a short array at least twice the band count n, the Count of the
            // axis descriptor stored under key 13: entries 0 to n-1 are values and n to 2n-1 are
            // flag words. Example with n = 3 and {100, 200, 300, 0x1001, 0x0002, 0x1000}: values
            // {100, 200, 300}, directions {-1, 1, -1}, statuses {1, 2, 0}.
            string parName = outputParameter.Name;

            // .Value parameter, multichannel:
            valueParameter = ParameterFactory.CreateParameter(parName + "Value", ParameterDataType.Int16, 1, true);
            valueParameter.Unit = ModelUnits.UnitdB100;
            valueParameter.UnitOutput = ModelUnits.UnitdB;
            if (model != null) model.Localization.Localize(valueParameter, parName);

            // The cast throws if the descriptor under key 13 is not an AxisDescriptor; the same
            // axis reference is then passed to all three Descriptors.Add calls.
            AxisDescriptor axis = ((AxisDescriptor)outputParameter.Descriptors[13L]);
            valueParameter.Validating = false;
            short[] data = (short[])outputParameter.Value;
            // The copy length comes from axis.Count, not data.Length, so the trailing flag words
            // stay out of the value array.
            short[] newData = new short[axis.Count];
            for (int i = 0; i < newData.Length; i++)
            {
                newData[i] = data[i];
            }
            valueParameter.Descriptors.Add(axis);
            valueParameter.Value = newData;
            // .Direction parameter, multichannel:
            directionParameter = ParameterFactory.CreateParameter(parName + "Direction", ParameterDataType.Int16, 1, true);
            directionParameter.LocalName = valueParameter.LocalName + "Direction";
            directionParameter.Validating = false;

            // The flag word for band i sits at i + n, so the direction loop reads only the second
            // half of data; a data array shorter than 2n throws IndexOutOfRangeException here.
            newData = new short[axis.Count];
            // translate to direction 1 or -1
            for (int i = 0; i < newData.Length; i++)
                newData[i] = (((data[i + newData.Length] & 0x1000) == 0) ?
                    ((short)1) : ((short)(-1)));

            directionParameter.Descriptors.Add(axis);
            directionParameter.Value = newData;
            // .Status parameter, multichannel:
            statusParameter = ParameterFactory.CreateParameter(parName + "Status", ParameterDataType.Int16, 1, true);
            statusParameter.LocalName = valueParameter.LocalName + "Status";
            statusParameter.Validating = false;

            // get rid of power normal from status
            newData = new short[axis.Count];
            // Status uses the same i + n offset and clears only bit 0x1000, matching the broadband
            // status mask.
            for (int i = 0; i < newData.Length; i++)
            {
                newData[i] = ((Int16)(data[i + newData.Length] & 0xEFFF));
            }
            statusParameter.Descriptors.Add(axis);
            statusParameter.Value = newData;
        }

        /// <summary>
        /// Value-only overload: same naming, units, localization and copy of the first axis.Count
        /// entries as the three-way version, for inputs that need no direction or status; entries
        /// from index n onward are ignored.
        /// </summary>
        private static void CreateParametersSICpb(IModel model, IParameter outputParameter, out IParameter valueParameter)
        {
            string parName = outputParameter.Name;

            // .Value parameter, multichannel:
            valueParameter = ParameterFactory.CreateParameter(parName + "Value", ParameterDataType.Int16, 1, true);
            valueParameter.Unit = ModelUnits.UnitdB100;
            valueParameter.UnitOutput = ModelUnits.UnitdB;
            if (model != null) model.Localization.Localize(valueParameter, parName);

            // As above, key 13 must hold an AxisDescriptor, whose Count sets how many values are
            // copied.
            AxisDescriptor axis = ((AxisDescriptor)outputParameter.Descriptors[13L]);
            valueParameter.Validating = false;
            short[] data = (short[])outputParameter.Value;
            short[] newData = new short[axis.Count];
            for (int i = 0; i < newData.Length; i++)
            {
                newData[i] = data[i];
            }
            valueParameter.Descriptors.Add(axis);
            valueParameter.Value = newData;

        }

        #endregion DLL methods

        /// <summary>
        /// Only Save is restricted: it is refused while the measurement machine is in any state
        /// other than Stopped or Paused and the AutoSave setup is on; every other command, and Save
        /// in any other case, returns true.
        /// </summary>
        public override bool CommandAllowed(string cmdName)
        {
            // autosave is not allowed if measurement is recording
            if (cmdName == "Save")
            {
                // The state is unboxed as Int32 before conversion to States, so the
                // MeasurementMachine parameter must hold a boxed Int32 or the cast throws.
                States measurementState = (States)(Int32)model.OutputParameters["MeasurementMachine"].Value;
                switch (measurementState)
                {
                    case States.Stopped:
                    case States.Paused:
                        break;
                    default:
                        // AutoSave is read the same way from the setup parameters, so it too must
                        // be a boxed Int32.
                        if (AutoSave.on == (AutoSave)(Int32)model.SetupParameters["AutoSave"].Value)
                        {
                            // The refusal path passes FeedBack.NoFeedBack to GUIFeedBack before
                            // returning false; the allowed paths make no such call.
                            measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// The setter replaces the reference without disposing the previous object; Dispose handles
        /// only the object held at that time.
        /// </summary>
        public SITotalSurface TotalSurface
        {
            get { return totalSurface; }
            set { totalSurface = value; }
        }

        /// <summary>
        /// Cleanup runs only while the disposed flag is false; managed members are released only
        /// when disposing is true, and base.Dispose runs inside the same guard after this class's
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (totalSurface != null)
                    {
                        if (totalSurface.CurrentSurface != null)
                        {
                            // Surface info is saved before totalSurface.Dispose, so it is written
                            // while the current surface is still reachable through totalSurface.
                            totalSurface.CurrentSurface.SaveSurfaceInfo();
                        }
                        totalSurface.Dispose();
                        // Nulling the field makes the null check fail on any later call, so the
                        // object is not disposed twice through this path.
                        totalSurface = null;
                    }
                    if (measurementMachine != null)
                    {
                        // Both FullScaleLevel handlers, on the plain name and on the Ch2-suffixed
                        // name, are removed before the machine is disposed; this removal happens
                        // only when measurementMachine is non-null.
                        model.OutputParameters["FullScaleLevel"].AfterChange -=
                            FullScaleLevelAfterChangeHandler;
                        model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange -=
                            FullScaleLevelAfterChangeHandler;
                        ((MeasurementMachineSI)measurementMachine).Dispose();
                        // Clearing the field after Dispose makes the measurementMachine check skip
                        // handler removal and disposal on any later call.
                        measurementMachine = null;
                    }
                }
                base.Dispose(disposing);
            }
        }
        protected override void DisposeTemplateSpecificParameterGroups()
        {
            // Disposes the two template setup groups, the no-save group first, and nulls each
            // field after its DisposeParameterGroup call so the references are dropped.
            DisposeParameterGroup(siSetupNoSaveParameterGroup);
            this.siSetupNoSaveParameterGroup = null;

            DisposeParameterGroup(siSetupParameterGroup);
            this.siSetupParameterGroup = null;
        }
    }
}
