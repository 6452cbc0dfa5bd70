/*
 * Collects the names of the building acoustics setup parameters as constants, so code that reads
 * or writes the setup parameter collection uses one spelling per key. The class is internal and
 * holds no state. Each constant's value equals its identifier.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Names of the building acoustics setup parameters, as the setup parameter collection knows them.
    /// </summary>
    internal static class SetupDefinition
    {
        /// <summary>
        /// Kept in alphabetical order by name, so a new key goes in its sorted place.
        /// </summary>
        public const string Apply6dBRule = "Apply6dBRule";
        public const string ApplyStandardDeviationCheck = "ApplyStandardDeviationCheck";
        public const string B2Input = "B2Input";
        public const string BAFunction = "BAFunction";
        public const string BAStandard = "BAStandard";
        public const string BATask = "BATask";
        public const string CL = "CL";
        public const string ChannelUsed = "ChannelUsed";
        public const string CorrOILR = "CorrOILR";
        public const string CorrOITL = "CorrOITL";
        public const string Cr = "Cr";
        public const string Excitation = "Excitation";
        public const string Floor = "Floor";
        public const string GeneratorTypeBAL = "GeneratorTypeBAL";
        public const string L1Input = "L1Input";
        public const string L2Input = "L2Input";
        public const string LevelMeasFlow = "LevelMeasFlow";
        public const string LevelPlannedMeas = "LevelPlannedMeas";
        public const string MeasL1andL2 = "MeasL1andL2";
        /// <summary>
        /// The per-source position counts come as three matching keys, for the L1, L2 and T2
        /// inputs. Next to them are the source counts NoOfLevelSources and NoOfReverbSources.
        /// </summary>
        public const string NoOfL1PerSource = "NoOfL1PerSource";
        public const string NoOfL2PerSource = "NoOfL2PerSource";
        public const string NoOfLevelSources = "NoOfLevelSources";
        public const string NoOfReverbSources = "NoOfReverbSources";
        public const string NoOfT2PerSource = "NoOfT2PerSource";
        public const string ReceivingRoomVolume = "ReceivingRoomVolume";
        public const string ReferenceCurveIncrement = "ReferenceCurveIncrement";
        /// <summary>
        /// Same string as Parameters.RelationSelectorName, so both constants name the same
        /// parameter.
        /// </summary>
        public const string RelationSelector = "RelationSelector";
        public const string ReverbMeasFlow = "ReverbMeasFlow";
        public const string RubberHammer = "RubberHammer";
        public const string RTDataAvailable = "RTDataAvailable";
        public const string SelectedReductionParameter = "SelectedReductionParameter";
        /// <summary>
        /// VP1 to VP3 are three parallel keys that differ only by suffix.
        /// </summary>
        public const string SelectedReductionRatingParameterVP1 = "SelectedReductionRatingParameterVP1";
        public const string SelectedReductionRatingParameterVP2 = "SelectedReductionRatingParameterVP2";
        public const string SelectedReductionRatingParameterVP3 = "SelectedReductionRatingParameterVP3";
        public const string SourceRoomVolume = "SourceRoomVolume";
        public const string T2Input = "T2Input";
        public const string TrafficType = "TrafficType";
    }
}
