// Stand-in for OpenNETCF.Net.AdapterStatusMonitor (OpenNETCF Smart Device Framework, CE only):
// reports adapter changes from .NET's NetworkChange events on this machine.
using System;
using System.Net.NetworkInformation;

namespace OpenNETCF.Net
{
    public class AdapterStatusMonitor
    {
        private static readonly AdapterStatusMonitor ndisMonitor = new AdapterStatusMonitor();
        private bool monitoring;

        public static AdapterStatusMonitor NDISMonitor
        {
            get { return ndisMonitor; }
        }

        public event AdapterNotificationEventHandler AdapterNotification;

        public void StartStatusMonitoring()
        {
            if (monitoring)
                return;
            monitoring = true;
            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
        }

        public void StopStatusMonitoring()
        {
            if (!monitoring)
                return;
            monitoring = false;
            NetworkChange.NetworkAvailabilityChanged -= NetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Raise(e.IsAvailable ? NdisNotificationType.NdisMediaConnect : NdisNotificationType.NdisMediaDisconnect);
        }

        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            Raise(NdisNotificationType.NdisBind);
        }

        private void Raise(NdisNotificationType type)
        {
            AdapterNotificationEventHandler handler = AdapterNotification;
            if (handler == null)
                return;
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                handler(this, new AdapterNotificationArgs(adapter.Name, type));
            }
        }
    }
}
