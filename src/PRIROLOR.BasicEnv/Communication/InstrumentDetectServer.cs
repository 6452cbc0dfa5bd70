/*
 * Advertises this instrument on the network and accepts remote connections to it. The constructor
 * fills an InstrumentInfo snapshot, keeps its remote-control and remote-display in-use flags
 * current through handler events, and starts TCP and USB channel listeners whose accepted channels
 * are registered with RemotingAdmin. On SLM generation 3 or lower it also watches network adapters
 * and runs a background thread that owns a UDP socket, sends one boot announcement, then answers
 * 50-byte IP-address requests with a 368-byte reply built from the snapshot; adapter rebinds
 * restart that thread and media loss closes open channels. On generation 4 or higher it calls the
 * native SystemApplicationReady(1) instead. The listener, thread, channel and disposed fields are
 * shared between the thread, the adapter callback and Dispose, the latter two serialized by
 * lock(this).
 */
using System;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using System.Threading;
using System.Runtime.InteropServices;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Communication
{
    /// <summary>
    /// Summary description for InstrumentDetectServer.
    /// </summary>
    public class InstrumentDetectServer : IInstrumentDetect, IDisposable
    {
        /// <summary>
        /// Accepts TCP connections on the constructor's port; set to null once Dispose has stopped
        /// it.
        /// </summary>
        private ChannelTcpAdmin channelAdmin = null;     
        /// <summary>
        /// USB counterpart of channelAdmin, opened with the same port number and routed to the same
        /// accept handler.
        /// </summary>
        private ChannelUsbAdmin channelAdminUsb = null;
        
        /// <summary>
        /// Snapshot returned to remote callers and copied into every ARP reply; the properties
        /// below and the connect/disconnect handlers write its internal fields directly.
        /// </summary>
        private InstrumentInfo instrumentInfo;          

        /// <summary>
        /// Most recently accepted channel from either listener; an earlier one is overwritten, not
        /// closed, when another arrives.
        /// </summary>
        private IChannel channel = null;
        /// <summary>
        /// These handlers' channels are closed when the network medium disconnects; remoteUpDown is
        /// only set through the UpDown property and has no in-use flag.
        /// </summary>
        private ServerConnectionHandler remoteControl = null;
        private ServerConnectionHandler remoteDisplay = null;
        private ServerConnectionHandler remoteUpDown = null;

        /// <summary>
        /// Queried for SlmGeneration in the constructor and again in Dispose, which repeat the same
        /// 3/4 split to decide what to start and what to stop.
        /// </summary>
        private ISystemInfo systemInfo;
        /// <summary>
        /// Only subscribed and started on generation 3 or lower.
        /// </summary>
        private OpenNETCF.Net.AdapterStatusMonitor adapterStatusMonitor = OpenNETCF.Net.AdapterStatusMonitor.NDISMonitor;

        #region Constructor
        /// <summary>
        /// The port is used for both the TCP and USB listeners. A null remoteControl or
        /// remoteDisplay leaves that in-use flag false because no events are wired, and a null
        /// locationID is stored as an empty string so BuildIdaARPPackage and FormatArpMessage can
        /// read its length.
        /// </summary>
        public InstrumentDetectServer(int port, int typeNo, string name, ServerConnectionHandler remoteControl, ServerConnectionHandler remoteDisplay, string locationID)
        {
            instrumentInfo = new InstrumentInfo();
            instrumentInfo.typeNo = typeNo;
            // Every instance built by this server reports CE as true.
            instrumentInfo.ce=true;
            instrumentInfo.name = name;

            if (remoteControl != null)
            {
                this.remoteControl = remoteControl;
                remoteControl.ConnectEvent += new EventHandler(remoteControl_ConnectEvent);
                remoteControl.DisconnectEvent += new EventHandler(remoteControl_DisconnectEvent);
            }

            if (remoteDisplay != null)
            {
                this.remoteDisplay = remoteDisplay;
                remoteDisplay.ConnectEvent += new EventHandler(remoteDisplay_ConnectEvent);
                remoteDisplay.DisconnectEvent += new EventHandler(remoteDisplay_DisconnectEvent);
            }

            if (locationID != null)
                instrumentInfo.locationID = locationID;
            else
                instrumentInfo.locationID = "";

            new StubIInstrumentDetect(this, "InstrumentDetectObject");
            channelAdmin = new ChannelTcpAdmin(port, true);
            // Both listeners share AcceptEventHandler, so the channel field ends up holding
            // whichever accept happened last.
            channelAdmin.AcceptEvent += new ChannelTcpAdmin.AcceptDelegate(AcceptEventHandler);
            channelAdmin.StartListen();

            channelAdminUsb = new ChannelUsbAdmin(port);
            channelAdminUsb.AcceptEvent += new ChannelUsbAdmin.AcceptDelegate(AcceptEventHandler);
            channelAdminUsb.StartListen();

            systemInfo = SystemInfoFactory.CreateSystemInfo();
            // The two conditions do not overlap, so exactly one of the two branches runs for any
            // generation value.
            if ((int)systemInfo.SlmGeneration <= 3)
            {
                adapterStatusMonitor.AdapterNotification += new OpenNETCF.Net.AdapterNotificationEventHandler(AdapterEventHandler);
                adapterStatusMonitor.StartStatusMonitoring();

                // The thread field is declared further down the class; it is the same field
                // AdapterEventHandler replaces and Dispose aborts.
                thread = new Thread(new ThreadStart(ARPBroadcasterThread));
                thread.Name = "InstrumentDetectServer.ARPBroadcaster";
                thread.Start();
            }

            if ((int)systemInfo.SlmGeneration >= 4)
            {
                // Native call into slmapi.dll; its return value is ignored and the trace below is
                // written regardless.
                SystemApplicationReady(1);
                DebugTraces.DebugPrint.Trace("System ARP Broadcaster Thread started");
            }
        }
        #endregion

        #region Adapter event handlers
        /// <summary>
        /// Runs on the monitor's notification callback under lock(this), the same lock Dispose
        /// takes, so a notification cannot interleave with disposal. Only connect/bind and
        /// disconnect notifications act; other types are only traced.
        /// </summary>
        private void AdapterEventHandler(object sender, OpenNETCF.Net.AdapterNotificationArgs e)
        {
            lock (this)
            {
                DebugTraces.DebugPrint.Trace("Adapter event " + e.NotificationType.ToString() + " for " + e.AdapterName + " received");
                PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss.ff") + "Adapter event " + e.NotificationType.ToString() + " for " + e.AdapterName + " received\r\n");

                switch (e.NotificationType)
                {
                    case OpenNETCF.Net.NdisNotificationType.NdisMediaConnect:
                    case OpenNETCF.Net.NdisNotificationType.NdisBind:
                        // Restart the ARP broadcaster on the new adapter
                        try
                        {
                            // A restart is only attempted while the broadcaster holds an open
                            // socket; closing it makes the blocked Receive in ARPBroadcasterThread
                            // throw, which that thread's outer catch swallows. If thread is null
                            // nothing is restarted.
                            if (listener != null)
                            {
                                listener.Close();
                                listener = null;
                                if (thread != null)
                                {
                                    // The ThreadId check keeps a thread from joining itself. Join
                                    // waits up to 500 ms and the old thread is aborted if it has
                                    // not ended by then; either way a fresh thread is started,
                                    // which begins with firsttime true and so sends a new boot
                                    // message.
                                    if ((thread.ThreadId != Thread.CurrentThread.ThreadId) && !thread.Join(500))
                                    {
                                        thread.Abort();
                                        thread = null;
                                    }
                                    thread = new Thread(new ThreadStart(ARPBroadcasterThread));
                                    thread.Name = "InstrumentDetectServer.ARPBroadcaster";
                                    thread.Start();
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Any failure while closing or restarting is swallowed by the empty catch
                        // above, so this case never throws back into the monitor.
                        break;

                    // Losing the link closes the accepted channel and the channels of all three
                    // handlers, but does not touch the in-use flags directly.
                    case OpenNETCF.Net.NdisNotificationType.NdisMediaDisconnect:
                        if (channel != null)
                        {
                            channel.Close();
                            channel = null;
                        }
                        if (remoteControl != null)
                            remoteControl.CloseChannel();
                        if (remoteDisplay != null)
                            remoteDisplay.CloseChannel();
                        if (remoteUpDown != null)
                            remoteUpDown.CloseChannel();
                        break;
                }
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Setters write straight into instrumentInfo, so the next GetInstrumentInfo call and the
        /// next ARP package built see the new value.
        /// </summary>
        public string Name
        {
            get { return instrumentInfo.Name; }
            set { instrumentInfo.name = value; }
        }

        /// <summary>
        /// Also changed by remoteControl's connect and disconnect handlers; whichever write happens
        /// last wins.
        /// </summary>
        public bool RemoteControlInUse
        {
            get { return instrumentInfo.RemoteControlInUse; }
            set { instrumentInfo.remoteControlInUse = value; }
        }

        public bool RemoteDisplayInUse
        {
            get { return instrumentInfo.RemoteDisplayInUse; }
            set { instrumentInfo.remoteDisplayInUse = value; }
        }

        /// <summary>
        /// A null set here is stored as is, unlike the constructor, which maps null to an empty
        /// string.
        /// </summary>
        public string LocationID
        {
            get { return instrumentInfo.locationID; }
            set { instrumentInfo.locationID = value; }
        }

        /// <summary>
        /// Write-only; the handler set here is only used when a media disconnect closes its
        /// channel, and no events are subscribed on it.
        /// </summary>
        public ServerConnectionHandler UpDown
        {
            set { remoteUpDown = value; }
        }
        #endregion

        #region IInstrumentDetect Members
        /// <summary>
        /// Explicit implementation, so callers must go through IInstrumentDetect. Each out value is
        /// read from the shared snapshot separately with no lock, so a concurrent connect or
        /// disconnect can change a flag between reads.
        /// </summary>
        void IInstrumentDetect.GetInstrumentInfo(out int typeNo, out bool CE, out string name, out bool remoteControlInUse, out bool remoteDisplayInUse, out string locationID)
        {
            typeNo = instrumentInfo.TypeNo;
            CE = instrumentInfo.CE;
            name = instrumentInfo.Name;
            remoteControlInUse = instrumentInfo.RemoteControlInUse;
            remoteDisplayInUse = instrumentInfo.RemoteDisplayInUse;
            locationID = instrumentInfo.LocationID;
        }
        #endregion

        #region Channel Admin event handlers
        /// <summary>
        /// Called by both listeners. The channel is configured before it is registered with
        /// RemotingAdmin.TheAdmin, and the previous channel reference is dropped without being
        /// closed.
        /// </summary>
        private void AcceptEventHandler(Object sender, ChannelAdminAcceptEventArgs e)
        {
            channel = e.Channel;
            channel.UpdateLastCommunicationTime = false;
            RemotingAdmin.TheAdmin.AddChannel (e.Channel);
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// After explicit disposal the finalizer is suppressed, so cleanup does not run twice.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~InstrumentDetectServer()
        {
            // Runs the same cleanup as Dispose(); Dispose(bool) does not look at its disposing
            // argument.
            Dispose(false);
        }

        /// <summary>
        /// Set once under lock(this) and read without the lock by ARPBroadcasterThread as its loop
        /// condition, so the thread leaves at its next check after disposal.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// Teardown order: close the UDP socket first so a blocked Receive returns, abort the
        /// thread (generation 3 or lower only), unsubscribe the handler events, close the accepted
        /// channel, stop both listeners, then stop the adapter monitor. The disposed flag makes any
        /// later call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock(this)
            {
                if (!(this.disposed))
                {
                    disposed = true;

                    if (listener != null)
                    {
                        listener.Close();
                        listener = null;
                    }

                    if (((int)systemInfo.SlmGeneration <= 3) && (thread != null))
                    {
                        thread.Abort();
                        thread = null;
                    }

                    if (remoteControl != null)
                    {
                        remoteControl.ConnectEvent -= new EventHandler(remoteControl_ConnectEvent);
                        remoteControl.DisconnectEvent -= new EventHandler(remoteControl_DisconnectEvent);
                    }

                    if (remoteDisplay != null)
                    {
                        remoteDisplay.ConnectEvent -= new EventHandler(remoteDisplay_ConnectEvent);
                        remoteDisplay.DisconnectEvent -= new EventHandler(remoteDisplay_DisconnectEvent);
                    }

                    if (channel != null)
                    {
                        channel.Close();
                        channel = null;
                    }

                    if (channelAdmin != null)
                    {
                        // StopListen is only called while listening, and an exception from it is
                        // traced but does not prevent unsubscribing and releasing the admin.
                        if (channelAdmin.Listening)
                        {
                            try
                            {
                                channelAdmin.StopListen();
                            }
                            catch (Exception e)
                            {
                                DebugTraces.DebugPrint.Trace("InstrumentDetectServer.Dispose, channelAdmin.StopListen threw Exception: " + e.Message);
                            }
                        }
                        channelAdmin.AcceptEvent -= new ChannelTcpAdmin.AcceptDelegate(AcceptEventHandler);
                        channelAdmin = null;
                    }

                    if (channelAdminUsb != null)
                    {
                        // Same handling as the TCP admin above.
                        if (channelAdminUsb.Listening)
                        {
                            try
                            {
                                channelAdminUsb.StopListen();
                            }
                            catch (Exception e)
                            {
                                DebugTraces.DebugPrint.Trace("InstrumentDetectServer.Dispose, channelAdminUsb.StopListen threw Exception: " + e.Message);
                            }
                        }
                        channelAdminUsb.AcceptEvent -= new ChannelUsbAdmin.AcceptDelegate(AcceptEventHandler);
                        channelAdminUsb = null;
                    }

                    // Mirrors the constructor's condition, so the monitor is only stopped where it
                    // was started.
                    if ((int)systemInfo.SlmGeneration <= 3)
                    {
                        adapterStatusMonitor.StopStatusMonitoring();
                        adapterStatusMonitor.AdapterNotification -= new OpenNETCF.Net.AdapterNotificationEventHandler(AdapterEventHandler);
                    }
                }
            }
        }

        #endregion

        #region remote control event handlers
        /// <summary>
        /// These four handlers only flip flags in the snapshot; nothing else in this class reacts
        /// to them.
        /// </summary>
        private void remoteControl_ConnectEvent(object sender, EventArgs e)
        {
            instrumentInfo.remoteControlInUse = true;
        }

        private void remoteControl_DisconnectEvent(object sender, EventArgs e)
        {
            instrumentInfo.remoteControlInUse = false;
        }
        #endregion

        #region remote display event handlers
        private void remoteDisplay_ConnectEvent(object sender, EventArgs e)
        {
            instrumentInfo.remoteDisplayInUse = true;
        }

        private void remoteDisplay_DisconnectEvent(object sender, EventArgs e)
        {
            instrumentInfo.remoteDisplayInUse = false;
        }
        #endregion

        #region remote connect from PC event handlers
        #region ARP Message stuff
        // Convert dotted notation IP address to a 32-bit integer
        static uint ipAddrStringToInt(string address)
        {
            if (address == "")
                return 0;

            byte[] ipAddressBytes;
            uint convertedIP = 0;
            System.Net.IPAddress ipAddress;

            // Parse throws on text that is not an IP address; nothing here catches it, so the
            // exception reaches the caller.
            ipAddress = System.Net.IPAddress.Parse(address);
            ipAddressBytes = ipAddress.GetAddressBytes();
            for (int index = ipAddressBytes.Length - 1; index >= 0; index--)
            {
                convertedIP = (convertedIP * 256) + ipAddressBytes[index];
            }

            return convertedIP;

        }

        // Create a UDP socket for listening on port 1024. This port
        //  is assigned to UDP connections done by the system in 
        //  response to ARP requests from a PC 
        private System.Net.Sockets.UdpClient CreateLocalSocket(int portNumber)
        {
            System.Net.IPEndPoint localIPEp;
            System.Net.Sockets.UdpClient localSocket;
            // First try the requested port on all local interfaces.
            try
            {
                localIPEp = new System.Net.IPEndPoint(System.Net.IPAddress.Any, portNumber);
                localSocket = new System.Net.Sockets.UdpClient(localIPEp);
            }
            catch (System.Net.Sockets.SocketException)
            {
                localSocket = null;// If the specific port number is not available we release the reference
            }
            if (localSocket != null)
                return localSocket;

            // if the port is already in use lets create a socket on any port number
            try
            {
                // Port 0 lets the system choose a free port, which the caller reads back from the
                // socket. If even this fails, a new SocketException without the original details
                // is thrown.
                localIPEp = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                localSocket = new System.Net.Sockets.UdpClient(localIPEp);
            }
            catch (System.Net.Sockets.SocketException)
            {
                DebugTraces.DebugPrint.Trace(" ARPBroadcasterThread Fatal Error - could not create UDPClient");
                throw new System.Net.Sockets.SocketException();
            }

            return localSocket;
        }

        /// <summary>
        /// Fills every field of the package struct from the adapter's address and the shared
        /// snapshot; strings keep their natural length and are only cut or padded to 64 bytes in
        /// FormatArpMessage.
        /// </summary>
        private IdaArpType BuildIdaARPPackage(string adapterIPAddress, Byte[] adapterMacAddress)
        {
            IdaArpType arpPackage;
            int ipInt, i, k;
            ushort[] macAddrWord = new ushort[3];
            Byte[] PetAddr = { 0, 0, 0, 0, 0, 0 };

            // Numeric fields are stored already in network byte order, except ipaddr, which uses
            // ipAddrStringToInt's own byte packing.
            arpPackage.version = (uint)System.Net.IPAddress.HostToNetworkOrder((int)3);
            arpPackage.text = ("Reply on request for IP address from B&K IDA frame");

            // Each pair of MAC bytes is packed low byte first: 00-11-22-33-44-55 gives words
            // 0x1100, 0x3322, 0x5544. The adapter address must have at least six bytes.
            macAddrWord[0] = (ushort)(adapterMacAddress[0] + (adapterMacAddress[1] << 8));
            macAddrWord[1] = (ushort)(adapterMacAddress[2] + (adapterMacAddress[3] << 8));
            macAddrWord[2] = (ushort)(adapterMacAddress[4] + (adapterMacAddress[5] << 8));
            arpPackage.macaddr = macAddrWord;
            arpPackage.ipaddr = ipAddrStringToInt(adapterIPAddress);

            // Type numbers 1125 and 1126 get fixed frame type constants and their own name prefix;
            // 2250 and 2270 use the type number itself; any other type sends frame type 0 and an
            // empty frame name.
            switch (instrumentInfo.TypeNo)
            {
                case 1125:
                    arpPackage.frametype = (uint)System.Net.IPAddress.HostToNetworkOrder(0x4C0008CA); // 'L',  2250L frametype
                    arpPackage.framename = ("BK2250L-" + instrumentInfo.Name);
                    break;


                case 1126:
                    arpPackage.frametype = (uint)System.Net.IPAddress.HostToNetworkOrder(0x4D0008CA); // 'M',  2250M frametype 
                    arpPackage.framename = ("BK2250M-" + instrumentInfo.Name);
                    break;

                case 2250:
                    arpPackage.frametype = (uint)System.Net.IPAddress.HostToNetworkOrder(instrumentInfo.TypeNo);
                    arpPackage.framename = ("PRIROLOR" + instrumentInfo.TypeNo.ToString() + "-" + instrumentInfo.Name);
                    break;

                case 2270:
                    arpPackage.frametype = (uint)System.Net.IPAddress.HostToNetworkOrder(instrumentInfo.TypeNo);
                    arpPackage.framename = ("PRIROLOR" + instrumentInfo.TypeNo.ToString() + "-" + instrumentInfo.Name);
                    break;

                default:
                    arpPackage.frametype = (uint)System.Net.IPAddress.HostToNetworkOrder(0);
                    arpPackage.framename = ("");
                    break;
            }
            arpPackage.framelocation = instrumentInfo.LocationID;
            // The frame counts as connected when either remote control or remote display is in
            // use; remoteUpDown plays no part.
            int i1 = (this.instrumentInfo.RemoteControlInUse || this.instrumentInfo.RemoteDisplayInUse) ? 1 : 0;
            i = i1;
            arpPackage.frameconnected = (uint)System.Net.IPAddress.HostToNetworkOrder(i);

            if (i == 1)
            {
                arpPackage.lasthost = "";
                arpPackage.lastuser = "";
            }
            else
            {
                arpPackage.lasthost = ("No Info");
                arpPackage.lastuser = ("Not Connected since Reset");
            }

            arpPackage.boot = (uint)System.Net.IPAddress.HostToNetworkOrder(0);  // We don't know if first boot, we assume not
            // Turns Name into a number by taking each character minus '0' (48) times a power of
            // ten from the right: "2746" gives 6 + 40 + 700 + 2000 = 2746. An empty name gives 0;
            // non-digit characters are not rejected and add their code minus 48 at their position.
            ipInt = 0;
            k = 1;
            for (i = instrumentInfo.Name.Length - 1; i >= 0; i--)
            {
                ipInt = ipInt + ((instrumentInfo.Name[i] - 48) * k);
                k = k * 10;
            }
            arpPackage.moduleserialno = (uint)System.Net.IPAddress.HostToNetworkOrder(ipInt);
            arpPackage.frameserialno = (uint)System.Net.IPAddress.HostToNetworkOrder(0);
            arpPackage.noofslots = (uint)System.Net.IPAddress.HostToNetworkOrder(0);
            arpPackage.slotno = (uint)System.Net.IPAddress.HostToNetworkOrder(0);
            // PetAddr is all zero, so pcetaddr starts as three zero words; FormatArpMessage fills
            // it when given a remote MAC.
            ushort[] petAddrWord = new ushort[3];
            petAddrWord[0] = (ushort)(PetAddr[0] + (PetAddr[1] << 8));
            petAddrWord[1] = (ushort)(PetAddr[2] + (PetAddr[3] << 8));
            petAddrWord[2] = (ushort)(PetAddr[4] + (PetAddr[5] << 8));
            arpPackage.pcetaddr = petAddrWord;

            return arpPackage;
        }

        /// <summary>
        /// Serializes into a fixed 368-byte layout: 4 (version) + 64 (text) + 6 (MAC) + 4 (IP) + 4
        /// (frame type) + 64 + 64 (name, location) + 4 (connected) + 64 + 64 (last host, last user)
        /// + 5 × 4 (boot, serials, slots) + 6 (requester MAC) = 368. The struct arrives by value,
        /// so changing boot here leaves the caller's copy alone, but the pcetaddr array is shared
        /// with it.
        /// </summary>
        private byte[] FormatArpMessage(IdaArpType arpPackage, ulong remoteMacAddr, int bootPackage)
        {
            IFormatter formatter = new BinaryFormatter();
            byte[] buffer = new byte[368];
            int bufferPosition = 0;

            formatter.WriteInt((int)arpPackage.version, ref buffer, ref bufferPosition);
            // Text fields are written one byte per character, truncated at 64 and zero padded;
            // each char is narrowed to its low 8 bits, so only characters below 256 survive
            // unchanged.
            for (int index = 0; index < 64; index++)
            {
                if (index < arpPackage.text.Length)
                    formatter.WriteByte((byte)arpPackage.text[index], ref buffer, ref bufferPosition);
                else
                    formatter.WriteByte((byte)0, ref buffer, ref bufferPosition);
            }
            formatter.WriteShort((short)arpPackage.macaddr[0], ref buffer, ref bufferPosition);
            formatter.WriteShort((short)arpPackage.macaddr[1], ref buffer, ref bufferPosition);
            formatter.WriteShort((short)arpPackage.macaddr[2], ref buffer, ref bufferPosition);
            formatter.WriteInt((int)arpPackage.ipaddr, ref buffer, ref bufferPosition);
            formatter.WriteInt((int)arpPackage.frametype, ref buffer, ref bufferPosition);
            for (int index = 0; index < 64; index++)
            {
                if (index < arpPackage.framename.Length)
                    formatter.WriteByte((byte)arpPackage.framename[index], ref buffer, ref bufferPosition);
                else
                    formatter.WriteByte((byte)0, ref buffer, ref bufferPosition);
            }
            for (int index = 0; index < 64; index++)
            {
                if (index < arpPackage.framelocation.Length)
                    formatter.WriteByte((byte)arpPackage.framelocation[index], ref buffer, ref bufferPosition);
                else
                    formatter.WriteByte((byte)0, ref buffer, ref bufferPosition);
            }
            formatter.WriteInt((int)arpPackage.frameconnected, ref buffer, ref bufferPosition);
            for (int index = 0; index < 64; index++)
            {
                if (index < arpPackage.lasthost.Length)
                    formatter.WriteByte((byte)arpPackage.lasthost[index], ref buffer, ref bufferPosition);
                else
                    formatter.WriteByte((byte)0, ref buffer, ref bufferPosition);
            }
            for (int index = 0; index < 64; index++)
            {
                if (index < arpPackage.lastuser.Length)
                    formatter.WriteByte((byte)arpPackage.lastuser[index], ref buffer, ref bufferPosition);
                else
                    formatter.WriteByte((byte)0, ref buffer, ref bufferPosition);
            }
            #region UpdateBootPackage
            // Only a bootPackage of exactly 1 marks a boot announcement; otherwise the package's
            // own boot value, 0 from BuildIdaARPPackage, is written.
            if (bootPackage == 1)
            {
                arpPackage.boot = (uint)System.Net.IPAddress.HostToNetworkOrder(bootPackage);
            }
            #endregion
            formatter.WriteInt((int)arpPackage.boot, ref buffer, ref bufferPosition);
            formatter.WriteInt((int)arpPackage.moduleserialno, ref buffer, ref bufferPosition);
            formatter.WriteInt((int)arpPackage.frameserialno, ref buffer, ref bufferPosition);
            formatter.WriteInt((int)arpPackage.noofslots, ref buffer, ref bufferPosition);
            formatter.WriteInt((int)arpPackage.slotno, ref buffer, ref bufferPosition);
            // A zero remoteMacAddr keeps the zero words from BuildIdaARPPackage. Otherwise the
            // lowest 48 bits are split into three 16-bit words, lowest first; any higher bits are
            // dropped.
            if (remoteMacAddr != 0)
            {
                arpPackage.pcetaddr[0] = (ushort)((remoteMacAddr & 0x000000000000FFFF));
                arpPackage.pcetaddr[1] = (ushort)((remoteMacAddr & 0x00000000FFFF0000) >> 16);
                arpPackage.pcetaddr[2] = (ushort)((remoteMacAddr & 0x0000FFFF00000000) >> 32);
            }
            formatter.WriteShort((short)arpPackage.pcetaddr[0], ref buffer, ref bufferPosition);
            formatter.WriteShort((short)arpPackage.pcetaddr[1], ref buffer, ref bufferPosition);
            formatter.WriteShort((short)arpPackage.pcetaddr[2], ref buffer, ref bufferPosition);
            return buffer;
        }

        /// <summary>
        /// Reads a 4-byte version converted from network order, 32 text bytes, 6 Ethernet bytes and
        /// a 4-byte IP left as read, 46 bytes in total, so the buffer must hold at least that many.
        /// </summary>
        private SetIPAddressType GetNewIPAddress(byte[] ipAddressBuffer)
        {
            SetIPAddressType ipAddr = new SetIPAddressType();
            int inPosition = 0;
            IFormatter formatter = new BinaryFormatter();

            ipAddr.version = (uint)System.Net.IPAddress.NetworkToHostOrder(formatter.ReadInt(ipAddressBuffer, ref inPosition));
            ipAddr.text = "";
            for (int index = 0; index < 32; index++)
                ipAddr.text = ipAddr.text + (char)formatter.ReadByte(ipAddressBuffer, ref inPosition);
            Byte[] tempByteBuffer = new Byte[6];
            for (int index = 0; index < 6; index++)
            {
                tempByteBuffer[index] = formatter.ReadByte(ipAddressBuffer, ref inPosition);
            }
            ipAddr.etaddr = tempByteBuffer;
            ipAddr.ipaddr = (uint)formatter.ReadInt(ipAddressBuffer, ref inPosition);
            return ipAddr;
        }

        #endregion


        /// <summary>
        /// Native readiness call, made only on generation 4 or higher and always with 1.
        /// </summary>
        [DllImport("slmapi.dll")]
        private static extern int SystemApplicationReady(int ready);

        /// <summary>
        /// IP Helper SendARP: resolves DestIP to a MAC address, returning 0 on success and writing
        /// the address into pMacAddr with its length in PhyAddrLen.
        /// </summary>
        [DllImport("iphlpapi.dll")]
        [CLSCompliant(false)]
        public static extern int SendARP(uint DestIP, uint SrcIP, out ulong pMacAddr, ref ulong PhyAddrLen);

        /// <summary>
        /// Broadcaster thread; replaced by AdapterEventHandler on rebind and aborted by Dispose.
        /// </summary>
        Thread thread;
        /// <summary>
        /// The broadcaster's UDP socket, kept in a field so AdapterEventHandler and Dispose can
        /// close it; a close makes the pending Receive throw, and the thread checks for null before
        /// each receive.
        /// </summary>
        System.Net.Sockets.UdpClient listener = null;

        #region ARP Server thread
        /// <summary>
        /// Runs until disposed: waits for a usable adapter, builds the reply package, sends a boot
        /// message on its first pass, then blocks until a 50-byte IP-address request arrives and
        /// answers it. Any exception inside the loop, including the one from a closed socket, only
        /// ends the current pass.
        /// </summary>
        private void ARPBroadcasterThread()
        {
            DebugTraces.DebugPrint.Trace(" ARPBT Started");
            // Port 1024 if free, otherwise a system-chosen port; a failure here happens before the
            // loop's try and is not caught by this method.
            System.Net.Sockets.UdpClient socket = CreateLocalSocket(1024);

            // The port actually bound, which may differ from 1024.
            int portNumber = ((System.Net.IPEndPoint)socket.Client.LocalEndPoint).Port;

            listener = socket;

            // create a sender socket
            System.Net.IPEndPoint senderEp = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

            System.Net.IPEndPoint remoteEp = new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, portNumber);
            // p_sender is the same socket as listener, so sends and receives share portNumber;
            // senderEp is overwritten by each Receive with the datagram's source.
            System.Net.Sockets.UdpClient p_sender = socket;

            // firsttime is per thread, so each thread started by the constructor or
            // AdapterEventHandler sends one boot message.
            bool firsttime = true;

            bool CS8900;        //shall we prefer a CS8900 ethernet adapter
            bool Aux;           //shall we prefer an Additional (other) ethenet card

            int CS8900Number, anotherNumber;
            int adaptersFound, busesScanned, adaptersToSend = 0;
            // Index of the chosen adapter in the adapters array, or -1 when none qualifies.
            int addresslen = -1;
            CS8900 = false;
            Aux = false;

            while (!disposed)
            {
                try
                {
                    IdaArpType[] idaArpPackageArray = null;
                    OpenNETCF.Net.NetworkInformation.NetworkInterface[] adapters;

                    // Polls once a second until an adapter qualifies and has an address other than
                    // 0.0.0.0.
                    while (true)
                    {
                        adaptersToSend = 0;
                        adaptersFound = 0;

                        #region Find Ethernet adapter
                        // Find a valid non loopback ethernet addapter
                        adapters = OpenNETCF.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                        if (adapters.Length > 0)
                        {
                            Aux = false;
                            CS8900 = false;
                            CS8900Number = -1;
                            anotherNumber = -1;

                            for (busesScanned = 0; busesScanned < adapters.Length; busesScanned++)
                            {
                                // Only Ethernet and Wi-Fi interfaces count. Adapters named
                                // starting with CS8900 count only on type 2270, so on other types
                                // CS8900 stays false and Aux decides.
                                if ((adapters[busesScanned].NetworkInterfaceType == OpenNETCF.Net.NetworkInformation.NetworkInterfaceType.Ethernet) || 
                                    (adapters[busesScanned].NetworkInterfaceType == OpenNETCF.Net.NetworkInformation.NetworkInterfaceType.Wireless80211))
                                {
                                    if ((this.instrumentInfo.typeNo == 2270) ||
                                        ((this.instrumentInfo.typeNo != 2270) &&
                                         (adapters[busesScanned].Name.StartsWith("CS8900") == false)))
                                    {
                                        adaptersFound++;
                                        if (adapters[busesScanned].Name.StartsWith("CS8900"))
                                        {
                                            CS8900 = true;
                                            CS8900Number = busesScanned;
                                        }
                                        else
                                        {
                                            Aux = true;
                                            anotherNumber = busesScanned;
                                        }
                                    }
                                }
                            }

                            if (adaptersFound > 0)
                            {
                                // At most one package is ever built, even when several adapters
                                // qualify.
                                adaptersToSend = 1;
                            }

                            // Any other qualifying adapter wins over a CS8900 one, and among
                            // several of the same kind the one found last is kept. Example: on a
                            // 2270 with adapters [CS8900, wlan], the wlan index is used.
                            if (CS8900)
                            {
                                // Another adapter has priority over the CS8900 adapter
                                if (Aux)
                                {
                                    CS8900 = false;
                                }
                            }

                            if (CS8900)
                                addresslen = CS8900Number;
                            else if (Aux)
                                addresslen = anotherNumber;
                            else
                                addresslen = -1;

                            // An adapter without an address yet sends the loop back to sleep.
                            if ((addresslen >= 0) && !adapters[addresslen].CurrentIpAddress.ToString().Equals("0.0.0.0"))
                            {
                                // Just generate one value array, no need to do it more than once per address
                                idaArpPackageArray = new IdaArpType[adaptersToSend];

                                // adaptersToSend is 1 here, so this builds one package from the
                                // chosen adapter's IP and MAC.
                                for (busesScanned = 0; busesScanned < adaptersToSend; busesScanned++)
                                {
                                    OpenNETCF.Net.NetworkInformation.PhysicalAddress Address = adapters[addresslen].GetPhysicalAddress();
                                    byte[] macAddr = new byte[6];
                                    macAddr = Address.GetAddressBytes();

                                    idaArpPackageArray[busesScanned] = BuildIdaARPPackage(adapters[addresslen].CurrentIpAddress.ToString(), macAddr);
                                }
                            }
                            else
                                adaptersToSend = 0;
                        }
                        #endregion

                        if (adaptersToSend == 0)
                        {
                            Thread.Sleep(1000);
                        }
                        else
                            break;
                    }

                    if (firsttime)
                    {
                        firsttime = false;
                        // Send unsolicited ARP message at boot
                        DebugTraces.DebugPrint.Trace(" ARPBT: Sending ARP boot message");
                        for (busesScanned = 0; busesScanned < adaptersToSend; busesScanned++)
                        {
                            Byte[] buffertoar = new Byte[368];
                            buffertoar = FormatArpMessage(idaArpPackageArray[busesScanned], 0, 1);

                            try
                            {
                                remoteEp.Address = adapters[addresslen].CurrentIpAddress;

                                if (!remoteEp.Address.ToString().Equals("0.0.0.0"))
                                {
                                    System.Net.IPEndPoint sendEp = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["InstrumentDetectBroadcastAddress"] ?? "127.0.0.1"), 1024);
                                    int bytesSent = p_sender.Send(buffertoar, buffertoar.Length, sendEp);
                                    if (bytesSent != buffertoar.Length)
                                    {
                                        PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss.ff") + " ARPBT: Buffer not all sent, sent: " + bytesSent + " bytes\r\n");
                                    }
                                    else
                                    {
                                        PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss.ff") + " ARPBT: ARP boot message sent from IP: " + remoteEp.Address.ToString() + "\r\n");
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                DebugTraces.DebugPrint.Trace(" ARPBT: Exception thrown sending boot message Broadcast " + e.Message);
                            }
                        }
                    }

                    // Drops datagrams until a 50-byte one arrives. The other listed sizes, among
                    // them 368, the size FormatArpMessage produces, are skipped silently; unlisted
                    // sizes and datagrams under 4 bytes are logged and skipped.
                    byte[] recievebuffer = null;
                    int lenB = 0;
                    bool ipadressARP;
                    ipadressARP = false;
                    do
                    {
                        // Taken when AdapterEventHandler or Dispose released the socket; lenB is
                        // never 50 at this point, so no reply is attempted and the outer loop runs
                        // again.
                        if (listener == null)
                            break;
                        recievebuffer = listener.Receive(ref senderEp);
                        lenB = recievebuffer.Length;
                        if (lenB >= 4)
                        {
                            if (lenB == 46)
                                ipadressARP = false; // ARP discovery
                            else if (lenB == 50)
                                ipadressARP = true; // request for IP address
                            else if (lenB == 66)
                                ipadressARP = false; // DHCP/TCP/IP string
                            else if ((lenB == 566) || (lenB == 530) || (lenB == 384) || (lenB == 368) || (lenB == 362) ||
                                (lenB == 342)
                                )
                                ipadressARP = false; // IJC/ARP/IdaDiscovery/IdaRequest/IdaSetIP
                            else
                            {
                                PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW("ARPBT: Received Non-ARP package from: " + senderEp.Address.ToString() + ", discarded" + "\r\n");
                            }
                        }
                        else
                        {
                            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW("ARPBT: Received incomplete package from: " + senderEp.Address.ToString() + ", discarded" + "\r\n");
                        }
                    } while (ipadressARP == false);

                    // Only a 50-byte datagram starting with the expected ASCII text is answered;
                    // anything else falls through and the outer loop starts a new pass.
                    if (lenB == 50)
                    {
                        // This is a request for IP address
                        string senderMessage = System.Text.Encoding.ASCII.GetString(recievebuffer, 0, recievebuffer.Length);
                        if (senderMessage.StartsWith("Request for IP address on B&K IDA frame"))
                        {
                            // Now we know that the package is a request for ip address on B&K IDA frame
                            // We need to extract the senders ipaddress and ethernet address

                            // Sender IP addres is easy
                            ulong Mac;
                            ulong Len = 6;
                            byte[] senderIP = new byte[4];
                            senderIP = senderEp.Address.GetAddressBytes();
                            uint destIP = (uint)((uint)senderIP[3] << 24) + ((uint)senderIP[2] << 16) + ((uint)senderIP[1] << 8) + senderIP[0];
                            int retCode = SendARP(destIP, 0, out Mac, ref Len);
                            #region pc_ethernet_address_retrival
                            // No reply is sent if the requester's MAC cannot be resolved.
                            if (retCode == 0)
                            {
                                #region Send ARP responses
                                for (busesScanned = 0; busesScanned < adaptersToSend; busesScanned++)
                                {
                                    byte[] buffertoar = new Byte[368];
                                    // The reply carries the requester's MAC in pcetaddr and goes
                                    // straight back to senderEp, the address and port the request
                                    // came from.
                                    buffertoar = FormatArpMessage(idaArpPackageArray[busesScanned], Mac, 0);

                                    try
                                    {
                                        remoteEp.Address = adapters[addresslen].CurrentIpAddress;

                                        if (!remoteEp.Address.ToString().Equals("0.0.0.0"))
                                        {
                                            int bytesSent = p_sender.Send(buffertoar, buffertoar.Length, senderEp);
                                            if (bytesSent != buffertoar.Length)
                                            {
                                                PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss.ff") + " ARPBT: Buffer not all sent, sent: " + bytesSent + " bytes\r\n");
                                            }
                                            else
                                                PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss.ff") + " ARPBT: ARP reply message sent from IP: " + remoteEp.Address.ToString() + " to IP: " + senderEp.Address.ToString() + "\r\n");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        DebugTraces.DebugPrint.Trace(" ARPBT: Exception thrown sending Broadcast " + e.Message);
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }
                }
                catch (Exception)
                {
                    // Well that exception is when the socket is closed, we accept that
                }
            }
            // Reached only after Dispose has set disposed.
            DebugTraces.DebugPrint.Trace(" ARPBT Disposed");
        }
        #endregion
        #endregion
    }
}
