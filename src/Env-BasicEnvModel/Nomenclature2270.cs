/*
 * Holds parameter names as public string constants, so callers can index parameter collections
 * through a checked identifier instead of a repeated literal. Each value is the exact key text.
 * The identifier usually equals that text, sometimes with "Name" added, and for the hyphenated
 * keys it writes "minus" where the value has "-".
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Names of the setup, system and output parameters of the enhanced logging SLM template. Group,
    /// Report and Result are the suffixes of the grouped output parameters (joined with "-").
    /// </summary>
    public static class Nomenclature2270
    {
        /// <summary>
        /// These are const, so every value is copied into the calling code when it is compiled.
        /// Changing a value therefore takes effect only in callers that are rebuilt, and being
        /// public, callers may live outside this assembly.
        /// </summary>
        public const string ACZPeaksLimit = "ACZPeaksLimit";
        public const string ACZPeaksLower = "ACZPeaksLower";
        public const string ACZPeaksUpper = "ACZPeaksUpper";
        /// <summary>
        /// The "Name" ending belongs only to the identifier. CalibrationSensitivityName holds
        /// "CalibrationSensitivity", and that shorter text is the key to look up.
        /// </summary>
        public const string CalibrationSensitivityName = "CalibrationSensitivity";
        public const string CriterionLevelName = "CriterionLevel";
        public const string DoseA = "DoseA";
        public const string DoseAFSQ = "DoseAFSQ";
        public const string EA = "EA";
        public const string ElapsedTime = "ElapsedTime";
        public const string ExchangeRateName = "ExchangeRate";
        public const string ExposureTimeName = "ExposureTime";
        /// <summary>
        /// The FourthCIC block and the ThirdCIC block list the same eight names after their ordinal
        /// prefix. No First or Second entries appear in this class.
        /// </summary>
        public const string FourthCICBackgroundLevelAfter = "FourthCICBackgroundLevelAfter";
        public const string FourthCICBackgroundLevelBefore = "FourthCICBackgroundLevelBefore";
        public const string FourthCICDeviationFromReference = "FourthCICDeviationFromReference";
        public const string FourthCICGeneratorLevel = "FourthCICGeneratorLevel";
        public const string FourthCICLevel = "FourthCICLevel";
        public const string FourthCICMeasureLevel = "FourthCICMeasureLevel";
        public const string FourthCICStatus = "FourthCICStatus";
        public const string FourthCICTimeZone = "FourthCICTimeZone";
        /// <summary>
        /// Not a parameter on its own, but a suffix joined after a base name with "-".
        /// </summary>
        public const string Group = "Group";
        public const string HumidityAverage = "HumidityAverage";
        public const string InputName = "Input";
        public const string LACEName = "LACE";
        public const string LACFmaxName = "LACFmax";
        public const string LACFminName = "LACFmin";
        public const string LACIeqName = "LACIeq";
        public const string LACImaxName = "LACImax";
        public const string LACIminName = "LACImin";
        public const string LACSmaxName = "LACSmax";
        public const string LACSminName = "LACSmin";
        public const string LACZpeakName = "LACZpeak";
        public const string LACeqName = "LACeq";
        public const string LAFSavQName = "LAFSavQ";
        public const string LAFTeqName = "LAFTeq";
        /// <summary>
        /// An identifier cannot contain "-", so this one spells it "minus". The value, and so the
        /// lookup key, keeps the hyphen.
        /// </summary>
        public const string LAFTeqminusLAeqName = "LAFTeq-LAeq";
        public const string LAIeqminusLAeqName = "LAIeq-LAeq";
        public const string LAN = "LAN";
        public const string LCZEName = "LCZE";
        public const string LCZFmaxName = "LCZFmax";
        public const string LCZFminName = "LCZFmin";
        public const string LCZIeqName = "LCZIeq";
        public const string LCZImaxName = "LCZImax";
        public const string LCZIminName = "LCZImin";
        public const string LCZSmaxName = "LCZSmax";
        public const string LCZSminName = "LCZSmin";
        public const string LCZeqName = "LCZeq";
        /// <summary>
        /// Same hyphen rule: the key is "LCeq-LAeq", not the identifier text.
        /// </summary>
        public const string LCeqminusLAeqName = "LCeq-LAeq";
        public const string Lday = "Lday";
        public const string Lden = "Lden";
        public const string Ldn = "Ldn";
        public const string Levening = "Levening";
        public const string Lnight = "Lnight";
        public const string MaxLAeqdT = "MaxLAeqdT";
        public const string OLpct = "OLpct";
        /// <summary>
        /// Entries are sorted in ordinal, case-sensitive order of their identifiers. That is why
        /// PROJDoseA comes before PeaksOverLevelName and TWA before TemperatureAverage, and a new
        /// constant belongs at its ordinal place.
        /// </summary>
        public const string PROJDoseA = "PROJDoseA";
        public const string PROJDoseAFSQ = "PROJDoseAFSQ";
        public const string PeaksOverLevelName = "PeaksOverLevel";
        public const string PersistentOverload = "PersistentOverload";
        public const string PhysicalUnitName = "PhysicalUnit";
        public const string PressureAverage = "PressureAverage";
        public const string RainGaugeAverage = "RainGaugeAverage";
        public const string ReferenceTimeName = "ReferenceTime";
        /// <summary>
        /// Joined as "-" plus Report after a base name. This gives keys such as
        /// "LoggingPeriodTimespan-Report", which the measurement machines look up.
        /// </summary>
        public const string Report = "Report";
        public const string ReportLevelNotificationAlarmName = "ReportLevelNotificationAlarm";
        public const string ReportLevelNotificationThresholdName = "ReportLevelNotificationThreshold";
        /// <summary>
        /// A further grouped-output suffix, joined with "-" in the same way as Group and Report.
        /// </summary>
        public const string Result = "Result";
        public const string SoundFieldName = "SoundField";
        public const string SoundRecordingModeName = "SoundRecordingMode";
        public const string StartDateTime = "StartDateTime";
        public const string StopDateTime = "StopDateTime";
        public const string TACZpeak = "TACZpeak";
        public const string TWA = "TWA";
        public const string TWAv = "TWAv";
        public const string TemperatureAverage = "TemperatureAverage";
        /// <summary>
        /// Mirrors the FourthCIC block name for name, with "Third" as the prefix.
        /// </summary>
        public const string ThirdCICBackgroundLevelAfter = "ThirdCICBackgroundLevelAfter";
        public const string ThirdCICBackgroundLevelBefore = "ThirdCICBackgroundLevelBefore";
        public const string ThirdCICDeviationFromReference = "ThirdCICDeviationFromReference";
        public const string ThirdCICGeneratorLevel = "ThirdCICGeneratorLevel";
        public const string ThirdCICLevel = "ThirdCICLevel";
        public const string ThirdCICMeasureLevel = "ThirdCICMeasureLevel";
        public const string ThirdCICStatus = "ThirdCICStatus";
        public const string ThirdCICTimeZone = "ThirdCICTimeZone";
        public const string ThresholdLevelName = "ThresholdLevel";
        public const string TimeWeightingUSName = "TimeWeightingUS";
        public const string TransducerIdName = "TransducerId";
        public const string TransducerNominalSensitivityName = "TransducerNominalSensitivity";
        public const string WindDirectionAverage = "WindDirectionAverage";
        public const string WindDirectionMax = "WindDirectionMax";
        public const string WindDirectionMin = "WindDirectionMin";
        public const string WindSpeedAverage = "WindSpeedAverage";
        public const string WindSpeedMax = "WindSpeedMax";
        public const string WindSpeedMin = "WindSpeedMin";
    }
}
