// Stand-in for OpenNETCF.Net.AdapterNotificationEventHandler (OpenNETCF Smart Device Framework, CE only).
namespace OpenNETCF.Net
{
    public delegate void AdapterNotificationEventHandler(object sender, AdapterNotificationArgs e);
}
