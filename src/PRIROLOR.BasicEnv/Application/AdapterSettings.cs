using System.Net;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Contains the current (active) adapter settings from the IP adapter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AdapterSettings
    {
        /// <summary>
        /// Name of the network adapter
        /// </summary>
        public string adapterName;
        /// <summary>
        /// Network settings ok
        /// </summary>
        public bool settingsValid; 
        /// <summary>
        /// IP Address
        /// </summary>
        public IPAddress currentIPAddress;
        /// <summary>
        /// Subnet mask, e.g.: 255.255.255.0
        /// </summary>
        public IPAddress currentSubnetMask; 
        /// <summary>
        /// IP Address of the default gateway
        /// </summary>
        public IPAddress defaultGateway; 
        /// <summary>
        /// IP Address of the preferred DNS server
        /// </summary>
        public IPAddress preferredDNSServer;
        /// <summary>
        /// IP Address of the alternate DNS server
        /// </summary>
        public IPAddress alternateDNSServer; 
        /// <summary>
        /// Dynamic Host Configuration Protocol (DHCP) flag: If true then the device will be set up automatically.
        /// </summary>
        public bool isDHCPEnabled; 
        /// <summary>
        ///  MAC address 
        /// </summary>
        public string mACAddress; 
        
        /// <summary>
        /// True when the DNS server addresses are obtained automatically rather than set by hand.
        /// Kept beside isDHCPEnabled because the two can differ. Sequential layout keeps the fields
        /// in declared order.
        /// </summary>
        public bool isDnsAutomatic;
    }
}
