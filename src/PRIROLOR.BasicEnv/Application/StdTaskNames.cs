namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Names of the standard tasks of UI.xml.
    /// </summary>
    public static class StdTaskNames
    {
        public const string BALevel = "BALevel";
        public const string BAReverberation = "BAReverberation";
        public const string CP = "CP";
        public const string SI = "SI";
        public const string TV = "TV";
    }
}
