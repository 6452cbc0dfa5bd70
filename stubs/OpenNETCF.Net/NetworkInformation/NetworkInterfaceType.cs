// Stand-in for OpenNETCF.Net.NetworkInformation.NetworkInterfaceType (OpenNETCF Smart Device Framework, CE only).
namespace OpenNETCF.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        Unknown = 1,
        Ethernet = 6,
        Loopback = 24,
        Wireless80211 = 71
    }
}
