namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Names of the standard views.
    /// </summary>
    public static class StdViewNames
    {
        public const string Compass = "Compass";
    }
}
