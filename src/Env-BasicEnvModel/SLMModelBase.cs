/*
 * Registers the SLM parameter set of a model on top of BasicEnvModel, filling two collections the
 * caller supplies: one of parameters and one of output parameters. Saving and not saving follow
 * the same path: the public entry method first runs the BasicEnvModel builder of the same name and
 * then the SLM builder in this class, so the SLM entries are added after the common ones. Most
 * results are added as a named group in the output collection, with one member then added to that
 * group in both collections. The microphone full-scale and maximum input levels for two channels
 * are built directly through ParameterFactory instead. The builders are static and hide base
 * members with new, so the version that runs is chosen by the type named at the call site, not by
 * the runtime model object, while the instance part only forwards constructor arguments and
 * exposes the inherited post-processing object.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Template model base for SLM models.
	/// </summary>
	public class SLMModelBase : BasicEnvModel
	{
		#region ITemplateModel Members

		/// <summary>
		/// Creates the parameters that are to be saved.
		/// </summary>
		/// <param name="model">Standard template model interface.</param>
		/// <param name="parameters">A collection of parameters.</param>
		/// <param name="outputParameters">A collection of output parameters.</param>
		public new static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The base parameters are created first and the SLM parameters are then appended, so
			// the SLM set keeps its place after the common ones in both collections.
			BasicEnvModel.CreateSaveParameters(model, parameters, outputParameters);
			// Both calls are bound at compile time because the methods are static.
			// BasicEnvModel.CreateSaveParameters names the base builder explicitly, so this method
			// does not call itself, and the unqualified call binds to this class's
			// CreateSaveParametersSLM. Code that calls the BasicEnvModel version directly gets
			// none of the SLM results, because new hides the base member rather than overriding
			// it. Keeping the SLM call second is what places the SLM entries after the common ones
			// in both collections.
			CreateSaveParametersSLM(model, parameters, outputParameters);
		}

		/// <summary>
		/// Creates the parameters that are unique in SLM model.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="outputParameters">The output parameters.</param>
		public new static void CreateSaveParametersSLM(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// Each result is made of two steps: a group output parameter is created first, and
			// then the member parameter is added into that group by the same group name. The group
			// must exist before the member is added, and the two name strings must match exactly.
			CreateAddGroupOutputParameter(model, outputParameters, "LAFTeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAFTeq-Group", "LAFTeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACFmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACFmax-Group", "LACFmax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACSmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACSmax-Group", "LACSmax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACImax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACImax-Group", "LACImax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZFmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZFmax-Group", "LCZFmax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZSmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZSmax-Group", "LCZSmax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZImax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZImax-Group", "LCZImax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACFmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACFmin-Group", "LACFmin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACSmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACSmin-Group", "LACSmin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACImin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACImin-Group", "LACImin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZFmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZFmin-Group", "LCZFmin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZSmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZSmin-Group", "LCZSmin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZImin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZImin-Group", "LCZImin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACZpeak-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACZpeak-Group", "LACZpeak", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);			
			// ===========================================================================
			DateTime noTimeAvailable = DateTime.MinValue;
			// TACZpeak has no level unit, so its undefined value is a date/time with zone instead
			// of a number; DateTime.MinValue stands for "no peak time available" so readers can
			// tell an unmeasured peak from a real timestamp.
			BKTimeZone tz = BKTimeZone.GetTimeZoneByIndex(1);
			// The zone comes from BKTimeZone.GetTimeZoneByIndex(1), and the last constructor
			// argument is false. Both are passed through as they stand, so what the undefined
			// value means beyond its DateTime.MinValue part is decided inside DateTimeZone and
			// BKTimeZone. A new DateTimeZone is built on every call of this method, so collections
			// filled by separate calls each get their own instance rather than one shared object.
			DateTimeZone dateTimeZone = new DateTimeZone(noTimeAvailable, tz, false);
			// The group is given null for both units, and the member on the next line does the
			// same, because its data type is DateTimeZone rather than a number. Every group in
			// this method is declared with the same unit pair as its member, for example UnitdB100
			// and UnitdB for the levels, UnitKelvin and UnitCelsius for temperature, and null and
			// null here and for LAN. Keep that pairing when adding or changing a result, and keep
			// the group call ahead of the member call.
			CreateAddGroupOutputParameter(model, outputParameters, "TACZpeak-Group", null, null);
			// This is the only place in the method where the parameter returned by
			// CreateAddToGroupOutputParameter is kept, because the member needs a setting the
			// helper has no argument for. The undefined value is assigned after the helper
			// returns, so the helper never sees it while it builds and adds the member. The other
			// members, including the LAN member, which takes
			// PostProcessing.noLevelCountersPlusExtras in place of the 0 the others pass, are left
			// with whatever the helper sets.
			IParameter parZpeak = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "TACZpeak-Group", "TACZpeak", OutputParameterGroupIndex.Total, 0, ParameterDataType.DateTimeZone, null, null);
			// Without this the parameter would fall back to whatever default the parameter type
			// gives, and an unset peak time could be shown or saved as if it were a measured
			// moment.
			parZpeak.UndefinedValue = dateTimeZone;
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACIeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACIeq-Group", "LACIeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZIeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZIeq-Group", "LCZIeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACeq-Group", "LACeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZeq-Group", "LCZeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LACE-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACE-Group", "LACE", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCZE-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZE-Group", "LCZE", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LAIeq-LAeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAIeq-LAeq-Group", "LAIeq-LAeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LCeq-LAeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCeq-LAeq-Group", "LCeq-LAeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LAFTeq-LAeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAFTeq-LAeq-Group", "LAFTeq-LAeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "OLpct-Group", ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "OLpct-Group", "OLpct", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LAN-Group", null, null);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAN-Group", "LAN", OutputParameterGroupIndex.Total, PostProcessing.noLevelCountersPlusExtras, ParameterDataType.Int32, null, null);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "LAFSavQ-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAFSavQ-Group", "LAFSavQ", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "TWA-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "TWA-Group", "TWA", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "TWAv-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "TWAv-Group", "TWAv", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "EA-Group", ModelUnits.UnitPa2h, ModelUnits.UnitPa2h);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "EA-Group", "EA", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitPa2h, ModelUnits.UnitPa2h);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "DoseA-Group", ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "DoseA-Group", "DoseA", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "DoseAFSQ-Group", ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "DoseAFSQ-Group", "DoseAFSQ", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "PROJDoseA-Group", ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PROJDoseA-Group", "PROJDoseA", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "PROJDoseAFSQ-Group", ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PROJDoseAFSQ-Group", "PROJDoseAFSQ", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "ACZPeaksLimit-Group", ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "ACZPeaksLimit-Group", "ACZPeaksLimit", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "ACZPeaksUpper-Group", ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "ACZPeaksUpper-Group", "ACZPeaksUpper", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "ACZPeaksLower-Group", ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "ACZPeaksLower-Group", "ACZPeaksLower", OutputParameterGroupIndex.Total,0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit);
			// Weather Station values
			CreateAddGroupOutputParameter(model, outputParameters, "WindDirectionAverage-Group", ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindDirectionAverage-Group", "WindDirectionAverage", OutputParameterGroupIndex.Total,0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "WindDirectionMin-Group", ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindDirectionMin-Group", "WindDirectionMin", OutputParameterGroupIndex.Total,0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "WindDirectionMax-Group", ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindDirectionMax-Group", "WindDirectionMax", OutputParameterGroupIndex.Total,0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "WindSpeedAverage-Group", ModelUnits.UnitmPers, ModelUnits.UnitmPers);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindSpeedAverage-Group", "WindSpeedAverage", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "WindSpeedMin-Group", ModelUnits.UnitmPers, ModelUnits.UnitmPers);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindSpeedMin-Group", "WindSpeedMin", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "WindSpeedMax-Group", ModelUnits.UnitmPers, ModelUnits.UnitmPers);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindSpeedMax-Group", "WindSpeedMax", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "TemperatureAverage-Group", ModelUnits.UnitKelvin, ModelUnits.UnitCelsius);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "TemperatureAverage-Group", "TemperatureAverage", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnitKelvin, ModelUnits.UnitCelsius);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "HumidityAverage-Group", ModelUnits.UnitPercent, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "HumidityAverage-Group", "HumidityAverage", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnitPercent, ModelUnits.UnitPercent);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "PressureAverage-Group", ModelUnits.UnithPa, ModelUnits.UnithPa);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PressureAverage-Group", "PressureAverage", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnithPa, ModelUnits.UnithPa);
			// ===========================================================================
			CreateAddGroupOutputParameter(model, outputParameters, "RainGaugeAverage-Group", ModelUnits.UnitMilliMeter, ModelUnits.UnitMilliMeter);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "RainGaugeAverage-Group", "RainGaugeAverage", OutputParameterGroupIndex.Total,0, ParameterDataType.Double, ModelUnits.UnitMilliMeter, ModelUnits.UnitMilliMeter);

			// The group and member are declared with dB100 as the stored unit and dB as the output
			// unit, the same pair used by the other level results.
			CreateAddGroupOutputParameter(model, outputParameters, "MaxLAeqdT-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// ===========================================================================
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "MaxLAeqdT-Group", "MaxLAeqdT", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			//Microphone full scale level [dB(Micro Pascal)], used in microphone mode
			IParameter fullScaleLevel = ParameterFactory.CreateScalarParameter("FullScaleLevel", ParameterDataType.Double);
			// Only UnitOutput is set here, whereas MaxInputLevel below sets both Unit and
			// UnitOutput; keep this difference in mind if the two are ever unified.
			fullScaleLevel.UnitOutput = ModelUnits.UnitdB;
			// A new UserObject is attached here because the later line that sets
			// SpecificUserObject casts UserObject back to that type. If this assignment were
			// removed or moved below that line, the cast would act on whatever the factory left in
			// the property. The BasicEnvUserObject is built from fullScaleLevel.Name, so the name
			// passed to CreateScalarParameter is also what that object and the localization call
			// receive.
			fullScaleLevel.UserObject = new UserObject();
			// Validation is turned off, so values from the instrument are stored as given without
			// range checks at this level.
			fullScaleLevel.Validating = false;
			// The undefined value of 140.0 dB is what readers get before the instrument reports a
			// full-scale level, so a display or calculation that uses it still has a plausible
			// level to work with rather than an empty value.
			fullScaleLevel.UndefinedValue = 140.0;
			// AlwaysUpdate is set on the full-scale level but not on the max input level, so the
			// two parameters may be refreshed differently even though they are built the same way
			// otherwise.
			fullScaleLevel.AlwaysUpdate = true;
			((UserObject)fullScaleLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(fullScaleLevel.Name);
			// The model may be null when parameters are built without a live template, and then
			// localization is skipped; the parameter is still added under its raw name.
			if (model != null)
				model.Localization.Localize(fullScaleLevel, fullScaleLevel.Name);
			// The same parameter object goes into both collections, so a change made through one
			// collection is seen through the other.
			parameters.Add(fullScaleLevel);
			// These scalar parameters belong to no group, so unlike the results above there is no
			// matching -Group entry in outputParameters for them. They also get no ParameterGroup
			// flag and no AddUserObjectInfo call, both of which the trigger-voltage builder below
			// applies to its parameter. All of their user-object setup is done by the explicit
			// lines above.
			outputParameters.Add(fullScaleLevel);
			//===========================================================================
			//Microphone input level [dB(Micro Pascal)], used in microphone mode
			IParameter maxInputLevel = ParameterFactory.CreateScalarParameter("MaxInputLevel", ParameterDataType.Double);
			// Unlike FullScaleLevel, the stored unit is set here as well as the output unit, both
			// to plain dB. The value is a Double, while the level results above are Int16 with
			// UnitdB100 as the stored unit and UnitdB as the output unit. These microphone
			// readings do not use that pairing and hold their value in dB as it stands.
			maxInputLevel.Unit = ModelUnits.UnitdB;
			// With Unit and UnitOutput equal, the stored and shown values use one unit. If either
			// is changed, the 140.0 undefined value below must be checked against the new stored
			// unit, because it is written as a plain number and nothing converts it.
			maxInputLevel.UnitOutput = ModelUnits.UnitdB;
			// As for FullScaleLevel, the UserObject must be in place before the SpecificUserObject
			// assignment a few lines down, because that line casts the property to UserObject.
			maxInputLevel.UserObject = new UserObject();
			// With validation off, a reading outside whatever range the parameter would otherwise
			// check is kept as given rather than turned away. All four microphone level parameters
			// built in this method set Validating to false, so they behave alike in this respect.
			maxInputLevel.Validating = false;
			// Same 140.0 dB undefined value as the full-scale level, so both channels and both
			// kinds of level start from the same placeholder.
			maxInputLevel.UndefinedValue = 140.0;
			((UserObject)maxInputLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel.Name);
			// The two Add calls below run whether or not the model is null, so a null model only
			// costs this parameter its localization. The group-based results earlier in the method
			// pass the model on to helpers instead. The no-save builders in this class read
			// model.Localization with no null check, so they need a non-null model.
			if (model != null)
				model.Localization.Localize(maxInputLevel, maxInputLevel.Name);
			// The parameter goes into parameters before outputParameters, the same order used for
			// the other three microphone levels. Both adds come after the unit, validation,
			// undefined-value and user-object settings, so each collection receives an object that
			// is already fully set up.
			parameters.Add(maxInputLevel);
			// With both adds done, the channel one microphone pair is complete. The channel two
			// pair below repeats the same steps with suffixed names, so the four parameters appear
			// in both collections in the order full scale, max input, full scale, max input.
			outputParameters.Add(maxInputLevel);
			//===========================================================================
			IParameter fullScaleLevel2 = ParameterFactory.CreateScalarParameter("FullScaleLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
			// The name is FullScaleLevel followed by Model.ChannelName(TChannels.Ch2), while
			// channel one uses the bare name, so the two channels are found under different names.
			// The localization call and BasicEnvUserObject below both receive this combined name.
			// As on channel one, Unit is not assigned here and only the output unit is set.
			fullScaleLevel2.UnitOutput = ModelUnits.UnitdB;
			// This must come before the SpecificUserObject cast further down, exactly as for
			// channel one.
			fullScaleLevel2.UserObject = new UserObject();
			fullScaleLevel2.Validating = false;
			// This is the same 140.0 placeholder used by the other three microphone levels, so a
			// channel two value that has not yet been reported reads the same as an unreported
			// channel one value.
			fullScaleLevel2.UndefinedValue = 140.0;
			// As on channel one, only the full-scale level is marked AlwaysUpdate.
			fullScaleLevel2.AlwaysUpdate = true;
			((UserObject)fullScaleLevel2.UserObject).SpecificUserObject = new BasicEnvUserObject(fullScaleLevel2.Name);
			// The lookup is done with the suffixed name built above, not with the bare channel-one
			// name, so the two channels are localized separately. As on channel one, a null model
			// skips this step, and the adds below still run.
			if (model != null)
				model.Localization.Localize(fullScaleLevel2, fullScaleLevel2.Name);
			parameters.Add(fullScaleLevel2);
			// Adding after the AlwaysUpdate and user-object steps means channel two reaches both
			// collections fully set up, in the same parameters-then-outputParameters order as
			// channel one.
			outputParameters.Add(fullScaleLevel2);
			//===========================================================================
			//Microphone input level [dB(Micro Pascal)], used in microphone mode
			IParameter maxInputLevel2 = ParameterFactory.CreateScalarParameter("MaxInputLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
			// Unit and UnitOutput are both set to dB here. This mirrors channel one's
			// MaxInputLevel and differs from the channel two full-scale level, which sets only the
			// output unit.
			maxInputLevel2.Unit = ModelUnits.UnitdB;
			maxInputLevel2.UnitOutput = ModelUnits.UnitdB;
			// The cast to UserObject a few lines below needs this object, as on channel one.
			maxInputLevel2.UserObject = new UserObject();
			// Validation is off as for the other three microphone levels, so channel two input
			// readings are not checked at this level either.
			maxInputLevel2.Validating = false;
			// Mirrors the first channel's MaxInputLevel; keep both channels' settings identical
			// when changing either one.
			maxInputLevel2.UndefinedValue = 140.0;
			((UserObject)maxInputLevel2.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel2.Name);
			// Localization uses the suffixed MaxInputLevel name, so channel two's input level is
			// looked up separately from channel one's. When the model is null this step is skipped
			// and the parameter keeps its raw combined name.
			if (model != null)
				model.Localization.Localize(maxInputLevel2, maxInputLevel2.Name);
			parameters.Add(maxInputLevel2);
			// These two adds end the saved SLM set. No group is created for the channel two pair
			// either, and nothing after them in this method touches the collections, so these are
			// the last entries this method adds.
			outputParameters.Add(maxInputLevel2);
		}

		/// <summary>
		/// Creates the trigger input voltage no-save parameter.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="outputParameters">The output parameters.</param>
		public static new void CreateTriggerInputVoltageNoSaveParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The trigger voltage is a live reading, so it is marked NoSave below; it also carries
			// the EnvJ2Power group flag together with NoSave.
			IParameter par = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "TriggerInputVoltage", 0, ParameterDataType.Double, ModelUnits.UnitV, ModelUnits.UnitV);
			((UserObject)par.UserObject).ParameterGroup = EParameterGroup.None | EParameterGroup.EnvInst;
			// The last argument of 1 is passed to the shared user-object setup for this parameter.
			AddUserObjectInfo(par, par.Name, 1);
		}

		/// <summary>
		/// Creates the parameters that are not saved.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="outputParameters">The output parameters.</param>

		public new static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The common no-save parameters are created before the SLM ones, the same order as for
			// the saved parameters.
			BasicEnvModel.CreateNoSaveParameters(model, parameters, outputParameters);
			// CreateNoSaveParametersSLM reads model.Localization with no null check, so this entry
			// point needs a non-null model. The SLM part adds plain, (SPL) and (100ms) live
			// levels. The (100ms) set has only the F and S variants and contains no LACI(100ms) or
			// LCZI(100ms). CreateTriggerInputVoltageNoSaveParameter is not called from here or
			// from the other builders in this class, so callers that want that reading must call
			// it themselves.
			CreateNoSaveParametersSLM(model, parameters, outputParameters); 
		}

		/// <summary>
		/// These are live readings for display and are not stored with results. The plain, (SPL)
		/// and (100ms) variants are separate parameters with separate names, and each is created
		/// only once per call.
		/// </summary>
		public new static void CreateNoSaveParametersSLM(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// Live levels use the same dB100 stored unit and dB output unit as the saved level
			// results, so they can be shown in the same way.
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF" , 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACS", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 						
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACI", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZS", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZI", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF(SPL)" , 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACS(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 						
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACI(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZS(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZI(SPL)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB);			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACS(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 						
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZS(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACZpeak1s" , 0, ParameterDataType.Int16, ModelUnits.UnitdB100 , ModelUnits.UnitdB); 			

			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "WindDirectionInst", 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
			// ===========================================================================
			CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "WindSpeedInst", 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);

			// LAeqdT is built as a group with a member here, like the saved results, although it
			// is created among the no-save parameters.
			CreateAddGroupOutputParameter(model, outputParameters, "LAeqdT-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// The member is added to the LAeqdT-Group created on the line above, so the two name
			// strings must match exactly. It uses Total as group index and 0 as the next argument,
			// like most saved results. The returned parameter is not kept, so the member gets only
			// what the helper sets. This group pair is the last thing the method adds, after the
			// two live wind readings.
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAeqdT-Group", "LAeqdT", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);


		}

		/// <summary>
		/// Gets the post processing.
		/// </summary>
		/// <value>The post processing.</value>
		public override PostProcessing PostProcessing
		{
			// Returns the post-processing object held by the base model; this class does not
			// create or replace it.
			get { return postProcessing; }
		}
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SLMModelBase"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="templateModelType">Type of the template model.</param>
		/// <param name="measurementsSupported">if set to <c>true</c> then the model supports measurements.</param>
		public SLMModelBase(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, Boolean measurementsSupported) : base(model, templateModelType, measurementsSupported)
		{
		}
		#endregion
	}
}
