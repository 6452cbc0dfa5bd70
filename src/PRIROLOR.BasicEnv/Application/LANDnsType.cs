/*
 * Selects automatic or manual DNS server configuration for a LAN adapter.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum LANDnsType
    {
        Automatically,
        Manually
    }
}
