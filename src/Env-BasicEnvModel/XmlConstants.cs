/*
 * Collects string constants for reading that document. ELEMENT_ names are element tags, and VALUE_
 * names are text values those elements can carry. The class is internal and static, holds no
 * state, and serves only code in this assembly. Because the members are const, their text is
 * compiled into every place that uses them.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Element names and values of the terminal setup document that the noise monitoring server sends
    /// (the children of its TerminalSetup element, as the streamer's setup check reads them too).
    /// </summary>
    internal static class XmlConstants
    {
        public const string ELEMENT_ACTUATOR = "Actuator";
        public const string ELEMENT_BANDWIDTH = "Bandwidth";
        public const string ELEMENT_CALIBRATION = "Calibration";
        public const string ELEMENT_COMPLETE_EVENT_SPECTRA_REPORT = "CompleteEventSpectraReport";
        public const string ELEMENT_CORRECTION = "Correction";
        public const string ELEMENT_DETECTOR = "Detector";
        public const string ELEMENT_EVENT_LEVEL = "EventLevel";
        public const string ELEMENT_EVENT_MAX_WIND_SPEED = "EventMaxWindSpeed";
        public const string ELEMENT_EVENT_RECORDING_LENGTH = "EventRecordingLength";
        public const string ELEMENT_HALF_SECOND = "HalfSecond";
        public const string ELEMENT_INDICATION_OF_CALIBRATION = "IndicationOfCalibration";
        public const string ELEMENT_MEASUREMENT_CONTROL = "MeasurementControl";
        public const string ELEMENT_MICROPHONE_SERIAL_NUMBER = "MicrophoneSerialNumber";
        public const string ELEMENT_PEAK_RECORDING_LEVEL = "PeakRecordingLevel";
        public const string ELEMENT_PEAK_WEIGHTING_FILTER = "PeakWeightingFilter";
        public const string ELEMENT_RECORDING_MODE = "RecordingMode";
        public const string ELEMENT_RECORDING_QUALITY = "RecordingQuality";
        public const string ELEMENT_SHORT = "Short";
        public const string ELEMENT_SHORT_RECORDING_LENGTH = "ShortRecordingLength";
        /// <summary>
        /// The element text is "SummerTime" with a capital T, even though the constant is named
        /// ELEMENT_SUMMERTIME.
        /// </summary>
        public const string ELEMENT_SUMMERTIME = "SummerTime";
        public const string ELEMENT_TIMEZONE = "TimeZone";
        public const string ELEMENT_WEATHER_INTERVAL = "WeatherInterval";
        public const string ELEMENT_WEIGHTING_FILTER = "WeightingFilter";
        /// <summary>
        /// The suffix 2 is part of the string itself, so "WeightingFilter2", "LEQ2" and "SPL2" are
        /// distinct from "WeightingFilter", "LEQ" and "SPL".
        /// </summary>
        public const string ELEMENT_WEIGHTING_FILTER2 = "WeightingFilter2";
        public const string VALUE_A = "A";
        public const string VALUE_ANALYSIS = "Analysis";
        public const string VALUE_B = "B";
        public const string VALUE_C = "C";
        public const string VALUE_CONTINUOUS = "Continuous";
        public const string VALUE_EVENT = "Event";
        public const string VALUE_FAST = "Fast";
        public const string VALUE_IMPULSE = "Impulse";
        public const string VALUE_LEQ = "LEQ";
        public const string VALUE_LEQ2 = "LEQ2";
        public const string VALUE_LISTENING = "Listening";
        public const string VALUE_OCTAVES = "Octaves";
        public const string VALUE_OFF = "Off";
        /// <summary>
        /// VALUE_SHORT and ELEMENT_SHORT hold the same text, "Short". The same word can be an
        /// element name or a value, depending on where it appears.
        /// </summary>
        public const string VALUE_SHORT = "Short";
        public const string VALUE_SLOW = "Slow";
        public const string VALUE_SPL = "SPL";
        public const string VALUE_SPL2 = "SPL2";
        public const string VALUE_THIRD_OCTAVES = "ThirdOctaves";
        public const string VALUE_Z = "Z";
    }
}
