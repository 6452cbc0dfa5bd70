// Stand-in for OpenNETCF.Net.NetworkInformation.NetworkInterface (OpenNETCF Smart Device Framework,
// CE only): the adapters of this machine, read through System.Net.NetworkInformation.
using System.Net;
using System.Net.Sockets;

namespace OpenNETCF.Net.NetworkInformation
{
    public class NetworkInterface
    {
        private readonly System.Net.NetworkInformation.NetworkInterface adapter;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface adapter)
        {
            this.adapter = adapter;
        }

        public static NetworkInterface[] GetAllNetworkInterfaces()
        {
            System.Net.NetworkInformation.NetworkInterface[] adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface[] result = new NetworkInterface[adapters.Length];
            for (int i = 0; i < adapters.Length; i++)
                result[i] = new NetworkInterface(adapters[i]);
            return result;
        }

        public string Name
        {
            get { return adapter.Name; }
        }

        public NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                switch (adapter.NetworkInterfaceType)
                {
                    case System.Net.NetworkInformation.NetworkInterfaceType.Ethernet:
                        return NetworkInterfaceType.Ethernet;
                    case System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211:
                        return NetworkInterfaceType.Wireless80211;
                    case System.Net.NetworkInformation.NetworkInterfaceType.Loopback:
                        return NetworkInterfaceType.Loopback;
                    default:
                        return NetworkInterfaceType.Unknown;
                }
            }
        }

        /// <summary>The first IPv4 address of the adapter, 0.0.0.0 when it has none.</summary>
        public IPAddress CurrentIpAddress
        {
            get
            {
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        return address.Address;
                }
                return IPAddress.Any;
            }
        }

        public PhysicalAddress GetPhysicalAddress()
        {
            return new PhysicalAddress(adapter.GetPhysicalAddress().GetAddressBytes());
        }
    }
}
