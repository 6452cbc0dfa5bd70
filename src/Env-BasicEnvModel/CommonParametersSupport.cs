namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Names of the output, setup and system parameters that the FFT measurement machine addresses.
    /// </summary>
    public static class CommonParametersSupport
    {
        public const string SuspendYaxisUpdate = "SuspendYaxisUpdate";
        public const string SetYAxisParameters = "SetYAxisParameters";
        public const string SetXAxis = "SetXAxis";
        public const string IsToneDetected = "IsToneDetected";
        public const string ToneStatusIndicator = "ToneStatusIndicator";
        public const string ToneStandard = "ToneStandard";
        public const string HeadphoneGainAnnotation = "HeadphoneGainAnnotation";

        /// <summary>
        /// Values of the ToneStatusIndicator output parameter.
        /// </summary>
        public enum ToneStatusIndicatorFlag : short
        {
            StatusIndicatorClear = 0
        }
    }
}
