/*
 * Describes one instrument as seen by discovery: its type, name, address and connection flags, set
 * through the internal fields or the internal constructor and exposed read-only through
 * properties. Two instances count as the same instrument when their transport address matches, the
 * USB address for BkUsb instances and the IP address otherwise; name, type and flags are ignored.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace PRIROLOR.BasicEnv.Communication
{
    /// <summary>
    /// Information about an instrument
    /// </summary>
    public class InstrumentInfo
    {
        /// <summary>
        /// Internal so code in this assembly, such as InstrumentDetectServer, can update them in
        /// place; the public surface stays read-only.
        /// </summary>
        internal int typeNo;
        internal string name;
        internal IPAddress ipAddr;
        internal bool ce;
        internal bool remoteControlInUse;
        internal bool remoteDisplayInUse;
        internal bool usb;
        internal bool bkUsb;
        internal bool dialUp;
        internal UsbAddress usbAdress;
        internal string locationID;
        internal bool useTunnelled;
        internal UInt16 tunnelPort;

        public int TypeNo
        {
            get { return typeNo; }
        }

        public string Name
        {
            get { return name; }
        }

        public IPAddress IpAddr
        {
            get { return ipAddr; }
        }

        public bool CE
        {
            get { return ce; }
        }

        public bool RemoteControlInUse
        {
            get { return remoteControlInUse; }
        }

        public bool RemoteDisplayInUse
        {
            get { return remoteDisplayInUse; }
        }

        public bool Usb
        {
            get { return usb; }
        }

        public bool BkUsb
        {
            get { return bkUsb; }
        }

        public bool DialUp
        {
            get { return dialUp; }
        }

        public UsbAddress UsbAdress
        {
            get { return usbAdress; }
        }

        public string LocationID
        {
            get { return locationID; }
        }

        /// <summary>
        /// Is this instrument connected tunnelled?
        /// </summary>
        public bool UseTunnelled
        {
            get { return useTunnelled; }
        }

        /// <summary>
        /// If this instrument is connected tunnelled, then this property contains the port number of the tunnel.
        /// </summary>
        [CLSCompliant(false)]
        public UInt16 TunnelPort
        {
            get { return tunnelPort; }
        }

        internal InstrumentInfo()
        {
        }

        /// <summary>
        /// Copies every argument into its field unchecked, so null names, addresses or location IDs
        /// are stored as given.
        /// </summary>
        internal InstrumentInfo(int TypeNo, string Name, IPAddress IpAddr, bool CE,
            bool RemoteControlInUse, bool RemoteDisplayInUse, bool Usb, bool BkUsb, bool DialUp, UsbAddress UsbAdress, string LocationID,
            bool UseTunnelled, UInt16 tunnelPort
            )
        {
            typeNo = TypeNo;
            name = Name;
            ipAddr = IpAddr;
            ce = CE;
            remoteControlInUse = RemoteControlInUse;
            remoteDisplayInUse = RemoteDisplayInUse;
            usb = Usb;
            bkUsb = BkUsb;
            dialUp = DialUp;
            usbAdress = UsbAdress;
            locationID = LocationID;
            useTunnelled = UseTunnelled;
            this.tunnelPort = tunnelPort;
        }

        /// <summary>
        /// Both null is equal, one null is not. A BkUsb left side needs a BkUsb right side whose
        /// UsbAdress is the same reference or has an equal Address; otherwise neither may be BkUsb
        /// and IpAddr is compared with object.Equals, so two null addresses match.
        /// </summary>
        public static bool operator ==(InstrumentInfo a, InstrumentInfo b)
        {
            // Check for null values.
            if (((object)a == null) || ((object)b == null))
            {
                return ((object)a == null) && (null == (object)b);
            }

            if (a.BkUsb)
            {
                return b.BkUsb && (a.UsbAdress == b.UsbAdress || (a.UsbAdress != null && b.UsbAdress != null && a.UsbAdress.Address == b.UsbAdress.Address));
            }
            else
            {
                return (!(b.BkUsb) && object.Equals(a.IpAddr, b.IpAddr));
            }
        }

        public static bool operator !=(InstrumentInfo a, InstrumentInfo b)
        {
            return !(a == b);
        }

        public override bool Equals(Object obj)
        {
            return (obj is InstrumentInfo) && (this == (InstrumentInfo)obj);
        }

        /// <summary>
        /// All BkUsb instances hash to 1 and the rest to their IP's hash or 0, which stays
        /// consistent with ==, since equal instances agree on BkUsb and, when not BkUsb, have equal
        /// IpAddr.
        /// </summary>
        public override int GetHashCode()
        {
 	         if (bkUsb)
 	             return 1;
 	         return (ipAddr == null) ? 0 : ipAddr.GetHashCode();
        }
    }
}
