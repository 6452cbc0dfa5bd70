/*
 * Names each LAN adapter setting whose change is reported, from adapter count and addressing,
 * through access point, security and encryption fields, to connection status and DNS type.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Local are network adapter configuration event types
    /// </summary>
    public enum LANAdapterEventType
    {
        LANAdapterCountChanged,
        LANAdapterNameChanged,
        LANAdapterConnectionTypeChanged,
        LANAdapterIPAddressChanged,
        LANAdapterSubnetMaskChanged,
        LANAdapterDefaultGatewayChanged,
        LANAdapterPreferredDNSServerChanged,
        LANAdapterAlternateDNSServerChanged,
        LANAdapterMACAddressChanged,
        LANAdapterAccessPointChanged,
        LANAdapterNearbyAccessPointsChanged,
        LANAdapterPreferredAccessPointsChanged,
        LANAdapterSecurityTypeChanged,
        LANAdapterEncryptionTypeChanged,
        LANAdapterEncryptionKeyChanged,
        LANAdapterConnectionStatusChanged,
        LANAdapterDnsTypeChanged,
        /// <summary>
        /// ModemChanged is the only member that is not about a LAN adapter. It has the implicit
        /// value 17, so any member inserted before it shifts that number.
        /// </summary>
        ModemChanged
    }
}
