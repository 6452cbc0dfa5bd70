/*
 * Builds the generator settings group: generator type, noise type and level, escape and build-up
 * times, a lower and upper frequency limit, and a sound-source equalization type. The normal
 * constructor makes group 19, and the BAL constructor makes group 29 with a generator type whose
 * choices depend on dualChannelPossible. Each constructor adds its own generator type parameter
 * and then calls DoGeneratorSetupParameterGroup with a name suffix, which appends the shared
 * parameters and raises Version from 0 to 2 as it goes. The static FrequencyList and
 * FrequencyListO arrays are public, and other groups build their own choices from FrequencyList.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// GeneratorGroup attributes
    /// </summary>
    public class GeneratorSetupParameterGroup : ModelParameterGroup
    {
        /// <summary>
        /// The BAL constructor appends this to every parameter name. Because Localize is called
        /// with param.Name, the suffix is also part of each localization key, e.g. "EscapeTimeBAL".
        /// </summary>
        public const string genPostfixBAL = "BAL";

        /// <summary>
        /// These are base names only; the added parameters are named base plus suffix, and the
        /// normal group uses an empty suffix.
        /// </summary>
        public const string GeneratorTypeName = "GeneratorType";
        public const string NoiseTypeName = "NoiseType";
        public const string NoiseLevelName = "NoiseLevel";
        public const string EscapeTimeName = "EscapeTime";
        public const string BuildUpTimeName = "BuildUpTime";
        public const string SoundSourceEqualizationTypeName = "SoundSourceEqualizationType";

        /// <summary>
        /// One-third-octave centre frequencies from 50 Hz to 10 kHz, 24 entries; other groups use
        /// this list for their values and default.
        /// </summary>
        public static readonly string[] FrequencyList = new string[] 
        {
            "50 Hz", "63 Hz", "80 Hz", "100 Hz", "125 Hz", "160 Hz", "200 Hz", "250 Hz", "315 Hz", "400 Hz", 
            "500 Hz", "630 Hz", "800 Hz", "1 kHz", "1.25 kHz", "1.6 kHz", "2 kHz", "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz", "8 kHz", "10 kHz" 
        };

        /// <summary>
        /// Octave centre frequencies from 63 Hz to 8 kHz.
        /// </summary>
        public static readonly string[] FrequencyListO = new string[] 
        {
            "63 Hz", "125 Hz", "250 Hz", "500 Hz", "1 kHz", "2 kHz", "4 kHz", "8 kHz" 
        };

        /// <summary>
        /// Both limits take their choices from FrequencyList and are stored as its strings, such as
        /// "1 kHz", not as numbers.
        /// </summary>
        public const string GeneratorLowerFrequencyName = "GeneratorLowerFrequency";
        public const string GeneratorHigherFrequencyName = "GeneratorHigherFrequency";

        /// <summary>
        /// Dispose only forwards to the base; this class keeps no instance fields of its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="lm"></param>
        public GeneratorSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // Version starts at 0 here, but DoGeneratorSetupParameterGroup sets it to 1 and then
            // 2, so the finished group has Version 2.
            Version = 0;

            // Group 19 is the normal generator group; the BAL constructor uses 29, so the two
            // groups have distinct ids.
            GroupId = 19;
            IParameter param = null;

            // generator type
            param = ParameterFactory.CreateScalarParameter(GeneratorTypeName, ParameterDataType.Enum,
                    new object[] { GeneratorType.Internal, GeneratorType.External });
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            param.DefaultValue = GeneratorType.Internal;

            // An empty suffix leaves the shared names unchanged, so this group gets "NoiseType",
            // "NoiseLevel" and so on.
            DoGeneratorSetupParameterGroup(lm, string.Empty);
        }

        /// <summary>
        /// This contructor is used for the BAL-option
        /// </summary>
        /// <param name="lm"></param>
        /// <param name="dualChannelPossible"></param>
        public GeneratorSetupParameterGroup(ILocalizationManager lm, bool dualChannelPossible)
            : base(lm)
        {
            Version = 0;

            // Group 29 is used for the BAL variant.
            GroupId = 29;

            object[] genTypes;
            // The Off choice is offered only when dual channel is possible.
            if (dualChannelPossible)
            {
                genTypes = new object[] { GeneratorType.Internal, GeneratorType.External, GeneratorType.Off };
            }
            else
            {
                genTypes = new object[] { GeneratorType.Internal, GeneratorType.External };
            }

            // This parameter is named "GeneratorTypeBAL", so it is separate from the normal
            // group's "GeneratorType" and is localized under its own key.
            IParameter param = ParameterFactory.CreateScalarParameter(GeneratorTypeName + genPostfixBAL, ParameterDataType.Enum,
                    genTypes);
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            // Internal is in both choice lists, so this default is valid whether or not Off is
            // offered.
            param.DefaultValue = GeneratorType.Internal;

            DoGeneratorSetupParameterGroup(lm, genPostfixBAL);
        }

        /// <summary>
        /// Adds the parameters shared by both constructors; addToNames keeps the names of the two
        /// groups apart, for example "NoiseType" and "NoiseTypeBAL".
        /// </summary>
        private void DoGeneratorSetupParameterGroup(ILocalizationManager lm, string addToNames)
        {
            IParameter param = null;

            // Noise type
            param = ParameterFactory.CreateScalarParameter(NoiseTypeName + addToNames, ParameterDataType.Enum,
                    new object[] { NoiseType.White, NoiseType.Pink });
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            param.DefaultValue = NoiseType.White;

            // Noise level
            param = ParameterFactory.CreateScalarParameter(NoiseLevelName + addToNames, ParameterDataType.Single,
                    -80.0f, 0.0f);
            param.UnitOutput = ModelUnits.UnitdB;
            param.Unit = ModelUnits.UnitdB;
            lm.Localize(param, param.Name);
            // The NumberUserObject attached here carries a Precision of 0.1 and a Step of 1.0 for
            // this dB value.
            param.UserObject = new NumberUserObject {Precision = 0.1f, Step =  1.0f};
            Parameters.Add(param);

            // EscapeTime         
            param = ParameterFactory.CreateScalarParameter(EscapeTimeName + addToNames, ParameterDataType.Int32, 
                0, (60));
            // Escape time allows 0 to 60 and defaults to 3, in the plain Units unit rather than a
            // time unit.
            param.DefaultValue = (3);
            param.Unit = ModelUnits.Units;
            param.UnitOutput = ModelUnits.Units;

            // Both Int32 time parameters turn off value-domain localization before Localize is
            // called, so their numbers are not treated as localized choices.
            param.ValueDomain.EnableLocalization = false;
            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // BuildUpTime
            param = ParameterFactory.CreateScalarParameter(BuildUpTimeName + addToNames, ParameterDataType.Int32, 
                1, 10);
            // The default of 1 is the lowest value that build-up time allows; its range is 1 to
            // 10.
            param.DefaultValue = (1);
            param.Unit = ModelUnits.Units;
            param.UnitOutput = ModelUnits.Units;

            param.ValueDomain.EnableLocalization = false;
            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // The frequency range limits belong to version 1 and the equalization type to version
            // 2; each version is set before the parameters it adds.
            Version = 1;

            // low Frequency selector
            param = ParameterFactory.CreateScalarParameter(GeneratorLowerFrequencyName + addToNames, ParameterDataType.String,
                    FrequencyList);
            // With the BAL suffix, the localization key becomes "GeneratorLowerFrequencyBAL".
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            param.DefaultValue = FrequencyList[0];

            // high Frequency selector
            param = ParameterFactory.CreateScalarParameter(GeneratorHigherFrequencyName + addToNames, ParameterDataType.String,
                    FrequencyList);
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            // The default range covers the whole list, from 50 Hz up to 10 kHz.
            param.DefaultValue = FrequencyList[FrequencyList.Length-1];

            Version = 2;

            // SoundSourceEqualizationType
            param = ParameterFactory.CreateScalarParameter(SoundSourceEqualizationTypeName + addToNames, ParameterDataType.Enum,
                    new object[] { SoundSourceEqualizationType.Off, 
                        SoundSourceEqualizationType.Type4292opt, 
                        SoundSourceEqualizationType.Type4295opt, 
                        SoundSourceEqualizationType.Type4296opt, 
                        SoundSourceEqualizationType.Type4292, 
                        SoundSourceEqualizationType.Type4295, 
                        SoundSourceEqualizationType.Type4296, 
                    });
            // There are seven equalization choices: Off plus three "opt" types and three plain
            // types. Off, the first entry, is the default. Here the default is set before
            // Localize, while the other parameters set it after.
            param.DefaultValue = SoundSourceEqualizationType.Off;
            lm.Localize(param, param.Name);
            Parameters.Add(param);
        }

        /// <summary>
        /// savedVersion is ignored, so loading a setup saved at Version 0 or 1 runs no extra step
        /// in this class.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which only forwards to the base.
        /// </summary>
        ~GeneratorSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
