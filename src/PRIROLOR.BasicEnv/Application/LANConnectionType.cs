namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Local area network connection types
    /// </summary>
    public enum LANConnectionType
    {
        /// <summary>
        /// How the adapter gets its IP address.
        /// </summary>
        DHCP,
        StaticIP
    };
}
