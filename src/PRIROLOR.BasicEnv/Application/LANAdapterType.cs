namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Local area network adapter types
    /// </summary>
    public enum LANAdapterType
    {
        /// <summary>
        /// Kind of LAN adapter present; NoLANAdapters is the first value, so it is the default.
        /// </summary>
        NoLANAdapters,
        InternalLANAdapter,
        ExternalLANAdapter
    }
}
