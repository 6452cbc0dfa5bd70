/*
 * String constants for status line names. Each value must match its status line name in UI.xml
 * character for character, because these strings are the only link between the two.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Names of the standard status lines of UI.xml.
    /// </summary>
    public static class StdStatusLineNames
    {
        public const string BasicMeasurement = "BasicMeasurement";
        public const string BasicLogging = "BasicLogging";
        public const string BasicReverberationTime = "BasicReverberationTime";
        public const string BasicBuildingAcoustics = "BasicBuildingAcoustics";
        public const string DualChBuildingAcoustics = "DualChBuildingAcoustics";
        public const string BasicFFT = "BasicFFT";
        public const string NMT = "NMT";
        public const string SI = "SI";
    }
}
