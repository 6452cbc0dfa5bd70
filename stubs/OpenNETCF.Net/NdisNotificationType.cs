// Stand-in for OpenNETCF.Net.NdisNotificationType (OpenNETCF Smart Device Framework, CE only).
namespace OpenNETCF.Net
{
    public enum NdisNotificationType
    {
        NdisMediaConnect = 1,
        NdisMediaDisconnect = 2,
        NdisBind = 0x10,
        NdisUnbind = 0x20
    }
}
