using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved CPB setup, GroupId 5, Version 0: bandwidth, CPB frequency weighting and the band range
    /// of the LACZeq (SIL) sum. The band lists name the centre frequencies in the style of the
    /// generator group ("12.5 Hz", "1.25 kHz").
    /// </summary>
    public class CPBParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string CPBBandwidthName = "CPBBandwidth";
        public const string CpbFreqWeightName = "CpbFreqWeight";
        public const string LACZeqLowerFrequencyName = "LACZeqLowerFrequency";
        public const string LACZeqHigherFrequencyName = "LACZeqHigherFrequency";

        /// <summary>Octave bands from 16 Hz to 16 kHz.</summary>
        public static readonly string[] FrequencyList = new string[]
        {
            "16 Hz", "31.5 Hz", "63 Hz", "125 Hz", "250 Hz", "500 Hz", "1 kHz", "2 kHz", "4 kHz", "8 kHz", "16 kHz"
        };

        /// <summary>Octave bands with the extended low frequency range, from 8 Hz to 16 kHz.</summary>
        public static readonly string[] ExtendedFrequencyList = new string[]
        {
            "8 Hz", "16 Hz", "31.5 Hz", "63 Hz", "125 Hz", "250 Hz", "500 Hz", "1 kHz", "2 kHz", "4 kHz", "8 kHz", "16 kHz"
        };

        /// <summary>One-third-octave bands from 12.5 Hz to 20 kHz.</summary>
        public static readonly string[] ThirdFrequencyList = new string[]
        {
            "12.5 Hz", "16 Hz", "20 Hz", "25 Hz", "31.5 Hz", "40 Hz", "50 Hz", "63 Hz", "80 Hz", "100 Hz", "125 Hz", "160 Hz",
            "200 Hz", "250 Hz", "315 Hz", "400 Hz", "500 Hz", "630 Hz", "800 Hz", "1 kHz", "1.25 kHz", "1.6 kHz", "2 kHz",
            "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz", "8 kHz", "10 kHz", "12.5 kHz", "16 kHz", "20 kHz"
        };

        /// <summary>One-third-octave bands with the extended low frequency range, from 6.3 Hz to 20 kHz.</summary>
        public static readonly string[] ExtendedThirdFrequencyList = new string[]
        {
            "6.3 Hz", "8 Hz", "10 Hz", "12.5 Hz", "16 Hz", "20 Hz", "25 Hz", "31.5 Hz", "40 Hz", "50 Hz", "63 Hz", "80 Hz",
            "100 Hz", "125 Hz", "160 Hz", "200 Hz", "250 Hz", "315 Hz", "400 Hz", "500 Hz", "630 Hz", "800 Hz", "1 kHz",
            "1.25 kHz", "1.6 kHz", "2 kHz", "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz", "8 kHz", "10 kHz",
            "12.5 kHz", "16 kHz", "20 kHz"
        };

        /// <summary>The octave bands of the Light instruments, which have no extended range.</summary>
        public static readonly string[] LightFrequencyList = FrequencyList;

        /// <summary>The one-third-octave bands of the Light instruments, which have no extended range.</summary>
        public static readonly string[] LightThirdFrequencyList = ThirdFrequencyList;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public CPBParameterGroup(ILocalizationManager lm, bool validation)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.CPBParameterGroupId;
            Version = 0;
            IParameter parameter = null;

            parameter = ParameterFactory.CreateScalarParameter(CPBBandwidthName, ParameterDataType.Enum, new object[] {
                CpbBandwidth.Octaves, CpbBandwidth.ThirdOctaves });
            Add(parameter);

            // With validation on, the list omits B, as the peak weighting of the SLM group does.
            if (validation)
            {
                parameter = ParameterFactory.CreateScalarParameter(CpbFreqWeightName, ParameterDataType.Enum, new object[] {
                    FreqWeight.A, FreqWeight.C, FreqWeight.Z });
            }
            else
            {
                parameter = ParameterFactory.CreateScalarParameter(CpbFreqWeightName, ParameterDataType.Enum, new object[] {
                    FreqWeight.A, FreqWeight.C, FreqWeight.Z, FreqWeight.B });
            }
            Add(parameter);

            // The range covers the whole list by default; the measurement machine narrows each list
            // to the bands on its side of the other limit.
            parameter = ParameterFactory.CreateScalarParameter(LACZeqLowerFrequencyName, ParameterDataType.String, ThirdFrequencyList);
            parameter.DefaultValue = ThirdFrequencyList[0];
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(LACZeqHigherFrequencyName, ParameterDataType.String, ThirdFrequencyList);
            parameter.DefaultValue = ThirdFrequencyList[ThirdFrequencyList.Length - 1];
            Add(parameter);
        }

        private void Add(IParameter parameter)
        {
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~CPBParameterGroup()
        {
            Dispose(false);
        }
    }
}
