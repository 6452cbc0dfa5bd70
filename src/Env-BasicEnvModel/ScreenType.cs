namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The kind of screen a segment layout is computed for (see Utility).
    /// </summary>
    public enum ScreenType
    {
        Script
    }
}
