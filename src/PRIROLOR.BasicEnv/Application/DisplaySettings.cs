namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The views last shown on the setup and template pages.
    /// </summary>
    public struct DisplaySettings
    {
        public int setupView;
        public int templateView;
    }
}
