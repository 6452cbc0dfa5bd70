namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Names of the standard template types.
    /// </summary>
    public static class StdTemplateNames
    {
        public const string NMT = "NMT";
    }
}
