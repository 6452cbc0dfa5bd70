/*
 * Builds parameter group 20 for occupational-health noise-exposure settings: the exchange rate,
 * exposure and reference durations, threshold, criterion and peak levels in dB, and a US
 * time-weighting choice. Each parameter is created with its range, localized under its own name
 * and added in a fixed order. Version stays 0, and SetupLoaded does nothing with a saved version.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application 
{
    /// <summary>
    /// OccupationalHealthGroup attributes
    /// </summary>
    public class OccupationalHealthSetupParameterGroup : ModelParameterGroup
    {
        /// <summary>
        /// These constant names end in "TypeName", but their values do not, so the parameter name
        /// and the localization key are plain strings such as "ExchangeRate".
        /// </summary>
        public const string ExchangeRateTypeName = "ExchangeRate";
        public const string TimeWeightingUSTypeName = "TimeWeightingUS";
        public const string ExposureTimeTypeName = "ExposureTime";
        public const string ReferenceTimeTypeName = "ReferenceTime";
        public const string ThresholdLevelTypeName = "ThresholdLevel";
        public const string CriterionLevelTypeName = "CriterionLevel";
        public const string PeaksOverLevelTypeName = "PeaksOverLevel";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public OccupationalHealthSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = 20;
            // Version is never raised in this constructor, so every parameter belongs to version
            // 0.
            Version = 0;

            IParameter param = null;

            // ExchangeRateType
            param = ParameterFactory.CreateScalarParameter(ExchangeRateTypeName, ParameterDataType.Enum,
                    new object[] { ExchangeRateType.dB4, ExchangeRateType.dB5, ExchangeRateType.dB6 });
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            // The default dB5 is the middle of the three exchange-rate choices.
            param.DefaultValue = ExchangeRateType.dB5;

            // Exposure
            param = ParameterFactory.CreateScalarParameter(ExposureTimeTypeName, ParameterDataType.TimeSpan,
                    System.TimeSpan.FromMinutes(1), System.TimeSpan.FromDays(1));

            // The default is 450 minutes (7.5 h), inside the allowed range of 1 minute to 1 day.
            param.DefaultValue = System.TimeSpan.FromMinutes(450);
            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // Reference Time
            param = ParameterFactory.CreateScalarParameter(ReferenceTimeTypeName, ParameterDataType.TimeSpan,
                    System.TimeSpan.FromMinutes(1), System.TimeSpan.FromDays(5));
            // The reference time is 8 h, inside 1 minute to 5 days; exposure is compared against
            // it.
            param.DefaultValue = System.TimeSpan.FromHours(8);
            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // Threshold
            param = ParameterFactory.CreateScalarParameter(ThresholdLevelTypeName, ParameterDataType.Double,
                    0.0d, 140.0d);
            // Threshold and criterion levels share the range of 0 to 140 dB. Their defaults, 70
            // and 85, sit 15 dB apart.
            param.UnitOutput = ModelUnits.UnitdB;
            param.Unit = ModelUnits.UnitdB;
            param.DefaultValue = 70.0d;

            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // Criterion Level
            param = ParameterFactory.CreateScalarParameter(CriterionLevelTypeName, ParameterDataType.Double,
                    0.0d, 140.0d);
            param.UnitOutput = ModelUnits.UnitdB;
            param.Unit = ModelUnits.UnitdB;
            param.DefaultValue = 85.0d;

            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // Peaks over Level
            param = ParameterFactory.CreateScalarParameter(PeaksOverLevelTypeName, ParameterDataType.Double,
                    0.0d, 200.0d);
            // Peaks-over level allows up to 200 dB, which is wider than the other two levels. Its
            // default of 140 equals their upper limit.
            param.UnitOutput = ModelUnits.UnitdB;
            param.Unit = ModelUnits.UnitdB;
            param.DefaultValue = 140.0d;
             
            lm.Localize(param, param.Name);
            Parameters.Add(param);

            // time weighting US 
            param = ParameterFactory.CreateScalarParameter(TimeWeightingUSTypeName, ParameterDataType.Enum,
                new object[] { TimeWeight.NoTimeWeight , TimeWeight.Fast, });
            lm.Localize(param, param.Name);
            Parameters.Add(param);
            // Only two time weightings are offered, and Fast, the second, is the default.
            param.DefaultValue = TimeWeight.Fast;  
        }
        
        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~OccupationalHealthSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
