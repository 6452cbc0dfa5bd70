// Stand-in for OpenNETCF.Net.NetworkInformation.PhysicalAddress (OpenNETCF Smart Device Framework, CE only).
namespace OpenNETCF.Net.NetworkInformation
{
    public class PhysicalAddress
    {
        private readonly byte[] address;

        public PhysicalAddress(byte[] address)
        {
            this.address = address;
        }

        public byte[] GetAddressBytes()
        {
            return (byte[])address.Clone();
        }
    }
}
