/*
 * Gathers the string keys under which the reverberation time template looks up its setup, system
 * and output parameters, plus the suffixes that form the per-parameter result names. Everything
 * here is a compile-time constant, so there is no state to share and no call order to keep.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Names of the setup, system and output parameters used by the reverberation time template.
	/// </summary>
	public static class Parameters
	{
		public const string WorkingProjectName = "WorkingProject";
		public const string MeasurementFlowName = "MeasurementFlow";
		public const string RelationSelectorName = "RelationSelector";
		public const string MapBased = "MapBased";
		public const string MeasAllPos = "MeasAllPos";
		public const string NoPosPerSource = "NoPosPerSource";

		/// <summary>
		/// The band limits come in two pairs, plain and WB, and each pair holds a lower and a
		/// higher frequency key.
		/// </summary>
		public const string ParameterLowerFrequency = "LowerFrequency";
		public const string ParameterHigherFrequency = "HigherFrequency";
		public const string ParameterWBLowerFrequency = "WBLowerFrequency";
		public const string ParameterWBHigherFrequency = "WBHigherFrequency";

		public const string ParameterPhysicalUnit = "PhysicalUnit";
		public const string ParameterTransducerNominalSensitivity = "TransducerNominalSensitivity";
		public const string ParameterCalibrationSensitivity = "CalibrationSensitivity";

		/// <summary>
		/// Each level key has a Shadow twin whose value is the base name plus "Shadow", so renaming
		/// one means renaming both.
		/// </summary>
		public const string FullScaleLevelName = "FullScaleLevel";
		public const string FullScaleLevelShadowName = "FullScaleLevelShadow";
		public const string MaxInputLevelName = "MaxInputLevel";
		public const string MaxInputLevelShadowName = "MaxInputLevelShadow";

		// Suffixes of the per-parameter (T20, T30, EDT) result names.
		public const string Status = "Status";
		public const string Regression = "Regression";
		public const string RelationSpectrum = "RelationSpectrum";
		public const string RelationStatus = "RelationStatus";
		public const string RoomAverage = "RoomAverage";
		public const string RoomAverageStatus = "RoomAverageStatus";
		public const string RoomAverageRegression = "RoomAverageRegression";
		public const string Average = "Average";
		public const string StatusAverage = "StatusAverage";
		public const string RoomAverageAverage = "RoomAverageAverage";
		public const string RoomAverageStatusAverage = "RoomAverageStatusAverage";
	}
}
