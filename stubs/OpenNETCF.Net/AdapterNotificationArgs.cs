// Stand-in for OpenNETCF.Net.AdapterNotificationArgs (OpenNETCF Smart Device Framework, CE only).
using System;

namespace OpenNETCF.Net
{
    public class AdapterNotificationArgs : EventArgs
    {
        private readonly string adapterName;
        private readonly NdisNotificationType notificationType;

        public AdapterNotificationArgs(string adapterName, NdisNotificationType notificationType)
        {
            this.adapterName = adapterName;
            this.notificationType = notificationType;
        }

        public string AdapterName
        {
            get { return adapterName; }
        }

        public NdisNotificationType NotificationType
        {
            get { return notificationType; }
        }
    }
}
