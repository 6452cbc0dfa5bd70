/*
 * Carries length-framed byte messages both ways over one TCP socket. A channel is created in one
 * of two ways. Either it is built with a name and opened with Connect, which sends that name as
 * the first frame, or ChannelTcpAdmin builds it around an accepted socket, and its reader thread
 * takes the peer's first frame as the name and calls the admin's OnAccept. Send writes each
 * message as a delimiter byte, a formatter-written length and the payload. A background reader
 * reassembles frames and raises MessageReceivedEvent. Close, a receive error or end of stream
 * shuts the socket and raises DisconnectEvent.
 */
namespace PRIROLOR.Platform.Communication
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using PRIROLOR.Platform.Utility.Win32;
	using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

	/// <summary>
	/// Summary description for ChannelTcp.
	/// </summary>
	public class ChannelTcp : IChannel, IDisposable
	{



        /// <summary>
        /// Sets disposing before closing, so the reader loop leaves at its next check of that flag
        /// instead of continuing after the socket is gone.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
            disposing = true;
            Dispose( true );
        }

        /// <summary>
        /// The lock and the disposed flag ensure Close runs at most once through this path, even if
        /// Dispose is called from several threads.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            lock(this)
            {
                if(disposing)
                {
                    if(!disposed)
                    {
                        disposed = true;
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Close the channel, but leave the channel administrator intact.
        /// Thus this method can be used when disconnecting to be ready for reconnecting.
        /// </summary>
        public virtual void Close()
        {
            // Each socket step has its own empty catch, so a failing Shutdown still lets Close and
            // the thread abort run.
            try
            {
                if(socket != null)
                {
                    try
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    catch
                    {
                        // Ignore
                    }
                    try
                    {
                        socket.Close();
                    }
                    catch
                    {
                        // Ignore
                    }
                    socket = null;
                    // The reader is not aborted when Close runs on the reader thread itself,
                    // because it would abort its own teardown. Comparing ThreadId values detects
                    // that case.
                    if(readThread != null && readThread.ThreadId != Thread.CurrentThread.ThreadId)
                    {
                        try
                        {
                            readThread.Abort();
                        }
                        catch
                        {
                        }
                        readThread = null;
                    }
                }
            }
            catch(Exception e)
            {
                // Failures are only logged; the finally block below still runs and the caller sees
                // no exception.
                Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + Thread.CurrentThread.Name + "ChannelTcp.Close exception: " + e.Message + "\r\n");
            }
            finally
            {
                // Runs on every call, even when socket was already null: the status timer is
                // stopped and DisconnectEvent is raised each time Close is called.
                timerDelegate = null;
                if(timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                socket = null;
                OnDisconnect();
            }
        }
        
        /// <summary>
        /// Port number on the remote machine as supplied when connecting
        /// </summary>
        public virtual int RemotePort 
		{
			get
			{
				return remotePort;
			}
        }
		/// <summary>
		/// Host-name of the remote machine as supplied when connecting
		/// </summary>
        public virtual string RemoteHostName 
		{	
			get
			{
				return remoteHostName;
			}
		}
		/// <summary>
		/// The formatter to use when sending data over the communications interface
		/// </summary>
        public virtual IFormatter Formatter 
		{	
			get
			{
				return formatter;
			}
		}
		/// <summary>
		/// Host-name of the machine we are bound to as assigned by the Socket.LocalEndPoint call
		/// </summary>
        public virtual string LocalHostName 
		{
			get
			{
				return localHostName;
			}
		}
		/// <summary>
		/// Port number that we are using on the local machine as assigned by the Socket.LocalEndPoint call
		/// </summary>
        public virtual int LocalPort
        {
            get
            {
                return localPort;
            }
        }
        /// <summary>
        /// Name of the channel as supplied by the creator
        /// </summary>
        public virtual string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// If true the last communication time of the connection gets updated when messages are send.
        /// Object leases as provided by remoting may use this information to determine whether to expire lease or not.
        /// </summary>
        public virtual bool UpdateLastCommunicationTime
        {
            get
            {
                return updateLastCommunicationTime;
            }
            set
            {
                this.updateLastCommunicationTime = value;
            }
        }
		/// <summary>
		/// Connect the channel to a remoting partner.
		/// Remoting communication host and port must be specified when constructing the class.
		/// </summary>
        public virtual void Connect(string remoteHostName) 
		{
			// Null and empty names both throw ArgumentOutOfRangeException before any socket work
			// is done.
			if ( remoteHostName == null || remoteHostName.Length == 0)
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Connect - Hostname must be specified\r\n");
				throw new System.ArgumentOutOfRangeException("Hostname must be specified");
			}
			
			// A channel connects only once while open. Close sets socket to null, which lets the
			// same channel object connect again.
			if ( socket != null )
			{
				Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Connect - Already created a connection\r\n");
				throw new System.InvalidOperationException("Already created a connection");
			}

            try
            {
                // A name that is not an IP literal is resolved by DNS and replaced with the first
                // IPv4 address found. If lookup throws, or yields no IPv4 address, the original
                // string is kept. IPAddress.Parse below then throws FormatException, which becomes
                // NoConnectionException.
                bool validIP = true;
                try
                {
                    // try to parse as valid IP
					IPAddress.Parse(remoteHostName);
                }
                catch(System.FormatException)
                {
                    Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Connect: Invalid IP-address\r\n");
                    validIP = false;
                }
                if(!validIP)
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(remoteHostName);

                    foreach(IPAddress ipAddress in hostEntry.AddressList)
                    {
                        if(ipAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            remoteHostName = ipAddress.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Connect: Invalid DNS lookup\r\n");
            }

            // RemoteHostName reports the resolved address, not the name the caller passed in.
            this.remoteHostName = remoteHostName;
			// IPv4 only, matching the InterNetwork address chosen during resolution.
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				// The port comes from the constructor, where it was checked against the admin's
				// listen port.
				socket.Connect(new IPEndPoint(IPAddress.Parse(remoteHostName), remotePort));
                IPEndPoint localEP = (IPEndPoint)socket.LocalEndPoint; 
                if (localEP != null)
                {
                    localHostName = localEP.Address.ToString();
                    localPort = localEP.Port;
                }  
                socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);    // Disable Nagle algoritm
                // Applies the custom keep-alive timing; if this fails, the connection still goes
                // ahead.
                SetKeepAlive();
			}
			catch(SocketException e)
			{
                Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Connect: " + e.Message + "\r\n");
				// Clearing socket means a later Connect is not refused with "Already created a
				// connection".
				socket = null;
				throw new NoConnectionException("", e);
			}
			catch(FormatException e)
			{
				// Reached when remoteHostName is still not an IP address after resolution.
				socket.Close();
				socket = null;
				throw new NoConnectionException("", e);
			}
      
			// This side sends the name instead of reading it, so its reader treats every incoming
			// frame as a message.
			channelNameExpected = false;

            // Create socket read thread
            readThread = new Thread(new ThreadStart (ReaderThreadProcedure));
			// The thread name includes host and port so debug output from the reader shows which
			// connection it came from.
			readThread.Name = "CERemoting.ChannelTCP.ReaderThreadProcedure " + remoteHostName + " port: " + remotePort;
			readThread.IsBackground = true;
			// The reader is already running before the name frame and OnConnect, so frames the
			// peer sends at once are read.
			readThread.Start();

            // Sized for the name's characters at the platform default character size plus four
            // bytes. WriteString takes the buffer and offset by ref and leaves len at the byte
            // count, which is exactly what Send transmits.
            byte[] buffer = new byte[(name.Length*Marshal.SystemDefaultCharSize) + 4];
            int len=0;
            // write name buffer    - first header
            formatter.WriteString(name, ref buffer, ref len);
            // This first frame becomes the channel name on the accepting side. There the reader
            // consumes it instead of raising MessageReceivedEvent, then calls
            // ChannelTcpAdmin.OnAccept.
            Send(buffer, len);
            // ConnectEvent fires only after the name frame has been handed to Send.
            OnConnect();
        }
		
        /// <summary>
        /// Send a block of data to the remote communication partner.
        /// </summary>
        /// <param name="message"> The data to send </param>
        /// <param name="length"> The length of the message to send. 
        /// This will often include a header, and might not equal the total length of the supplied array. </param>
        public virtual void Send(byte[] message, int length)     // Length is the number of bytes to send
        {
            // Sending on a closed or unconnected channel does nothing: no exception is thrown and
            // no MessageSentEvent is raised.
            if(socket == null || socket.Connected == false)
            {
                return;
            }
            int amountToSend=0;
            int sentLength = 0;
            byte[] subMessage = null;

            byte[] sendBuf= new byte[4];

            // Example: length 150000 gives q = 2 and r = 18928, so the 5-byte header goes alone,
            // then two 65536-byte chunks, then 18928 bytes. Length 100 gives q = 0, so one
            // 105-byte block holds header and payload together. Length 0 sends nothing.
            int q = length / maxMessageLength;
            int r = length % maxMessageLength;
            if(q > 0)
            {
                try
                {
                    int off=0;
                    // The header is the delimiter byte followed by the first four bytes the
                    // formatter wrote for the length. The length counts only the payload, not the
                    // header.
                    Formatter.WriteInt(length, ref sendBuf, ref off);
                    amountToSend = 5;
                    subMessage = new byte[amountToSend];
                    subMessage[0] = delimiterByte;
                    Array.Copy(sendBuf,0,subMessage,1,4);
                    // A short send throws InvalidOperationException, which this method does not
                    // catch. It reaches the caller and the channel is left open.
                    sentLength = socket.Send(subMessage, 0, amountToSend,SocketFlags.None);
                    if (sentLength != amountToSend)
                    {
                        Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Send: Error sent: " + sentLength + " bytes, attempted to send:" + amountToSend + "\r\n");
                        throw new System.InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentLength, amountToSend));
                    }
                    for(int i=0; i < q; i++)
                    {
                        amountToSend = maxMessageLength;
                        subMessage = new byte[amountToSend];
                        Array.Copy(message,i*maxMessageLength,subMessage,0,maxMessageLength);                        
                        sentLength = socket.Send(subMessage, 0, amountToSend,SocketFlags.None);
                        if(sentLength != amountToSend)
                        {
                            Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Send: Error sent: " + sentLength + " bytes, attempted to send:" + amountToSend + "\r\n");
                            throw new System.InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentLength, amountToSend));
                        }
                    }
                    if(r > 0)
                    {
                        amountToSend = r;
                        subMessage = new byte[amountToSend];
                        Array.Copy(message,q*maxMessageLength,subMessage,0,r);
                        sentLength = socket.Send(subMessage, 0, amountToSend,SocketFlags.None);
                        if(sentLength != amountToSend)
                        {
                            Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Send: Error sent: " + sentLength + " bytes, attempted to send:" + amountToSend + "\r\n");
                            throw new System.InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentLength, amountToSend));
                        }
                    }
                    // MessageSentEvent is raised only after every chunk has gone out, and it
                    // carries a copy of the payload.
                    OnMessageSend(message, 0, length);
                }
                catch (SocketException e)
                {
                    // Socket is already closed
                    System.Diagnostics.Trace.WriteLine(e.Message);
                    Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Send: Socket already closed\r\n");
                    // A SocketException closes the whole channel, which raises DisconnectEvent. It
                    // is not passed to the caller.
                    this.Close();
                }
            }
            else if(length > 0)
            {
                try
                {
                    int off=0;
                    Formatter.WriteInt(length, ref sendBuf, ref off);
                    // Header and payload are copied into one array so that a single socket Send
                    // carries the whole frame.
                    amountToSend = 5+length;
                    subMessage = new byte[amountToSend];
                    subMessage[0] = delimiterByte;
                    Array.Copy(sendBuf,0,subMessage,1,4);
                    Array.Copy(message,0,subMessage,5,length);

                    sentLength = socket.Send(subMessage, 0, amountToSend,SocketFlags.None);
                    if(sentLength != amountToSend)
                    {
                        Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Send: Error sent: " + sentLength + " bytes, attempted to send:" + amountToSend + "\r\n");
                        throw new System.InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentLength, amountToSend));
                    }
                    // Raised with the payload only, excluding the 5 header bytes.
                    OnMessageSend(message, 0, length);
                }
                catch (SocketException e)
                {
                    // Socket is already closed
                    System.Diagnostics.Trace.WriteLine(e.Message);
                    Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp Send: Socket already closed\r\n");
                    // Same handling as the chunked path: the channel closes and no exception
                    // reaches the caller.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Fills the 12-byte input of the Winsock SIO_KEEPALIVE_VALS control: an on flag, the idle
        /// time before the first probe, and the interval between probes, both in milliseconds.
        /// Fixed-IP channels wait 30000 ms and probe every 10000 ms. Other channels use 2000 ms and
        /// 1000 ms, so a dead peer is noticed much sooner.
        /// </summary>
        void SetKeepAlive()
        {
            const int SIO_KEEPALIVE_VALS = unchecked((int)0x98000004);
            byte[] optionInValue   = new byte[12];
            byte[] optionOutValue  = BitConverter.GetBytes( 0 );

            byte[] on              = BitConverter.GetBytes( 1 );
            byte[] keepAlive       = BitConverter.GetBytes( fixedIP ? 30000 : 2000 );
            byte[] heartBeatTimeout    = BitConverter.GetBytes( fixedIP ? 10000 : 1000 );
            Array.Copy( on,          0, optionInValue, 0, 4 );
            Array.Copy( keepAlive,   0, optionInValue, 4, 4 );
            Array.Copy( heartBeatTimeout, 0, optionInValue, 8, 4 );

            try
            {
                // A failure here is only logged; Connect carries on with the socket's existing
                // keep-alive behaviour.
                socket.IOControl( SIO_KEEPALIVE_VALS, optionInValue, optionOutValue );
            }
            catch(Exception e)
            {
                Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp keep-alive: " + e.Message + "\r\n");
            }
        }




		bool updateLastCommunicationTime = true;
		/// <summary>
		/// Shared by the reader and the status timer. The reader sets it after every receive and
		/// CheckStatus clears it. If the timer finds it already cleared, nothing was received
		/// during a whole timer period.
		/// </summary>
		bool readThreadAlive = true;
        /// <summary>
        /// Constructor of the channel used when using this class for communication over TCP
        /// </summary>
        /// <param name="channelAdmin"> Channel administrator. It keeps track of all channels created on a given host+port combination</param>
        /// <param name="name"> The name of the channel.</param>
        /// <param name="remotePort"> Port to connect to when activiting Connect</param>
        /// <param name="formatter"> The formatter to use for serializing the blob sent.</param>
        public ChannelTcp(ChannelTcpAdmin channelAdmin, string name, int remotePort, IFormatter formatter, bool fixedIP)
        {
			if(channelAdmin == null)
			{
				Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: The channel adminstrator must be specified\r\n");
				throw new System.ArgumentNullException("channelAdmin", "The channel adminstrator must be specified");
			}
            if(formatter == null)
            {
                Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: The formatter must be specified\r\n");
                throw new System.ArgumentNullException("formatter", "The formatter must be specified");
            }
			if(name == null && name.Length == 0)
			{
				Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: Channel name must be specified\r\n");
				throw new System.ArgumentOutOfRangeException("Channel name must be specified");
			}
			if(channelAdmin.ListenPort != remotePort)
			{
				Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: Channel administrator must be for same port as the channel\r\n");
				throw new System.ArgumentOutOfRangeException("Channel administrator must be for same port as the channel");
			}
			this.channelAdmin = channelAdmin;
            this.name = name;
			this.remotePort = remotePort;
			this.formatter = formatter;
            this.fixedIP = fixedIP;
		}

        /// <summary>
        /// Constructor of the channel based on the Socket representing the remoting communication
        /// </summary>
        /// <param name="channelAdmin"> Channel administrator. It keeps track of all channels created on a given host+port combination</param>
        /// <param name="socket"> Communications handle used to send/receive remoting commands. </param>
        /// <param name="formatter"> The formatter to use for serializing the blob sent.</param>
        internal ChannelTcp(ChannelTcpAdmin channelAdmin, Socket socket, IFormatter formatter, bool fixedIP)
        {
			if(channelAdmin == null)
			{
				Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: The channel adminstrator must be specified\r\n");
				throw new System.ArgumentNullException("channelAdmin", "The channel adminstrator must be specified");
			}
            if(formatter == null)
            {
                Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: The formatter must be specified\r\n");
                throw new System.ArgumentNullException("formatter", "The formatter must be specified");
            }
			if(socket == null)
			{
				Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "ChannelTcp: Socket must be specified\r\n");
				throw new System.ArgumentNullException("socket", "Socket must be specified");
			}
            IPEndPoint remoteEP = (IPEndPoint)socket.RemoteEndPoint;

			this.channelAdmin = channelAdmin;
			this.socket = socket;
            // RemoteEndPoint is cast to IPEndPoint, so the socket must be an IP socket.
            remoteHostName = remoteEP.Address.ToString();
            remotePort = remoteEP.Port;
			this.formatter = formatter;
            this.fixedIP = fixedIP;
			// The local address and port are filled in only when the socket reports a local
			// endpoint.
			IPEndPoint localEP = (IPEndPoint)socket.LocalEndPoint;
			if(localEP != null)
			{
				localHostName = localEP.Address.ToString();
				localPort = localEP.Port;
			}
			socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);    // Disable Nagle algoritm
			// Uses the socket's standard keep-alive option; the custom timing from SetKeepAlive is
			// not applied on this path.
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, 0);   // Don't linger, i.e. accept the fact that the close make take some time

            // Set up timer to check status of socket. Used if no data is received for some time.
            timerDelegate = new System.Threading.TimerCallback(CheckStatus);
            // First check after 30000 ms, then every 30000 ms. Only channels built on an accepted
            // socket get this timer.
            timer = new Timer(timerDelegate, null, 30000, 30000);

			readThreadAlive = true;
			// The peer's first frame carries the channel name, so the reader must parse it as a
			// name rather than raise it as a message.
			channelNameExpected = true;
            // Create thread used to read and act on messages
            readThread = new Thread(new ThreadStart (ReaderThreadProcedure));
            readThread.Name = "ChannelTCP.RTP remoteport: " + socket.RemoteEndPoint.ToString() + " localPort: " + localPort;  // Must use socket to get remoteport info, as this information is not readily avail otherwise
			readThread.IsBackground = true;
			readThread.Start();
        }
        /// <summary>
        /// Status check method called by the timer. Check if the socket is still operational.
        /// Called rather frequently, so pay special attention to performance of this method.
        /// </summary>
        /// <param name="info"></param>
        private void CheckStatus(object info)
        {
            // Runs on a timer thread. A null socket means the channel is already closed, so there
            // is nothing to check.
            if(socket == null)
            {
                return;
            }
            bool connected = socket.Connected;
			// Example: data arrives at 0 s and sets the flag; the tick at 30 s clears it. If no
			// receive has returned by 60 s, that tick finds it still false and closes. An idle
			// accepted channel therefore closes 30 to 60 s after its last data.
			if(readThreadAlive == false)
			{
                this.Close();
                Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "Socket closed - not used for 30 s\r\n");
                return;
			}
			// The flag is set again only when the reader's Receive returns, not when data is sent.
			readThreadAlive = false;    // Reset flag, flag is automatically set when socket is used.
        }

        protected virtual void OnDisconnect()
        {
            if(DisconnectEvent != null)
            {
                // Handlers run one at a time in subscription order; an exception in one skips the
                // handlers after it.
                Delegate[] delegateList = DisconnectEvent.GetInvocationList();
                if(delegateList != null)
                {
                    foreach(EventHandler eh in delegateList)
                    {
                        eh(this, EventArgs.Empty); 
                    }
                }
            }
        }
		protected virtual void OnConnect()
		{
            // Raised after the name frame is sent (Connect) or received (accepting side). It runs
            // on the reader thread on the accepting side.
            if(ConnectEvent != null)
            {
                ConnectEvent(this, EventArgs.Empty); 
            }
		}
		protected virtual void OnMessageReceived(byte[] buffer, int offset, int length)
		{
			if(MessageReceivedEvent!=null)
			{
				// Handlers get their own copy of just the payload, because the reader shifts and
				// reuses workBuffer as soon as the event returns.
				byte[] messageBuffer = new byte[length];
                Array.Copy(buffer,offset,messageBuffer,0,length);
                MessageReceivedEvent(this,new ChannelMessageEventArgs(messageBuffer));
			}
		}
        protected virtual void OnMessageSend(byte[] buffer, int offset, int length)
        {
            if(MessageSentEvent != null)
            {
                // Copied so the caller can reuse its buffer as soon as Send returns.
                byte[] messageBuffer = new byte[length];
                Array.Copy(buffer,offset,messageBuffer,0,length);
                MessageSentEvent(this,new ChannelMessageEventArgs(messageBuffer));
            }
        }
        /// <summary>
        /// Loops until Dispose sets disposing. Each pass receives up to 64 KiB, appends it to
        /// workBuffer at workBufferIdx, then takes out every complete frame. Any exception not
        /// handled inside closes the socket, raises DisconnectEvent and ends the thread.
        /// </summary>
        private void ReaderThreadProcedure()
        {
            try
            {
                byte[] buffer = new byte[maxMessageLength];
                // workBufferIdx counts the valid bytes at the start of workBuffer that are not yet
                // handled.
                byte[] workBuffer = new byte[maxMessageLength];    // Just initial size. Will be enlarged when we receive the length field
                int workBufferIdx = 0;
                int bytesRead = 0;
                // Set once the length of the frame at the start of workBuffer has been used to
                // size the buffer; cleared after each complete frame.
                bool lengthFieldRead = false;

                while(disposing == false)
                {
                    try
                    {
                        if(socket != null)
                        {
                            bool isConnected = socket.Connected;
                            if(isConnected)
                            {
                                bytesRead = socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);

                                // Only a receive that lands in an empty work buffer begins with a
                                // frame header, so only then can its length be used to size the
                                // buffer before the payload arrives.
                                if(bytesRead >= 5 && lengthFieldRead == false && workBufferIdx == 0)  // Keep track of when we have the length field read (only a read that starts a packet holds it)
                                {
                                    int off=1;
                                    int bufLen = Formatter.ReadInt(buffer, ref off);
                                    // Rejects negative lengths, and lengths so close to
                                    // int.MaxValue that bufLen + maxMessageLength would overflow.
                                    // For example, int.MaxValue - 65535 fails. The exception ends
                                    // the reader through the outer catch.
                                    if(bufLen < 0 || bufLen > int.MaxValue - maxMessageLength)
                                    {
                                        throw new System.InvalidOperationException("Invalid message length received: " + bufLen);
                                    }
                                    if(workBuffer != null)
                                    {
                                        // Replacing the array here loses nothing, because
                                        // workBufferIdx is 0 and no buffered bytes exist yet.
                                        if(bufLen > workBuffer.Length + maxMessageLength)
                                        {
                                            // Enlargen buffer if too small. 
                                            // There might be a few extra bytes read - in order to make sure that there is space enough for those
                                            // we enlargen with maxMessageLength at least
                                            workBuffer = new byte[bufLen+maxMessageLength];
                                        }
                                    }
                                    else
                                    {
                                        // Enlargen buffer if too small. 
                                        // There might be a few extra bytes read - in order to make sure that there is space enough for those
                                        // we enlargen with maxMessageLength at least
                                        workBuffer = new byte[bufLen+maxMessageLength];
                                    }
                                    lengthFieldRead = true;
                                }
                                // Growth with bytes already buffered copies them across and adds
                                // 64 KiB of spare room. Example: 100000 bytes held plus 65536 just
                                // read do not fit in 131072, so a 231072-byte buffer replaces it.
                                if(workBufferIdx + bytesRead > workBuffer.Length)
                                {
                                    // Enlargen buffer, keeping the bytes of the packet(s) not yet handled
                                    byte[] largerBuffer = new byte[workBufferIdx + bytesRead + maxMessageLength];
                                    Array.Copy(workBuffer, 0, largerBuffer, 0, workBufferIdx);
                                    workBuffer = largerBuffer;
                                }
                                // New bytes always go after the unhandled ones, so partial frames
                                // from earlier reads stay in front.
                                Array.Copy(buffer, 0, workBuffer, workBufferIdx, bytesRead);
                            }
                        }
                    }
                    catch(SocketException e)
                    {
                        // A socket error closes the channel and reports the disconnect. bytesRead
                        // is then forced to 0 so the check below leaves the thread.
                        Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ") + Thread.CurrentThread.Name + " Socket error: " + e.ErrorCode + " on receive - " + e.Message + "\r\n");
                        if(socket != null)
                        {
                            try{
                                socket.Close();
                            } catch {}
                            socket = null;
                        }

                        OnDisconnect();
                        bytesRead = 0;
                    }
					readThreadAlive = true;		// Set flag, thus we don't kill the channel connection under heavy load

					// A zero-byte receive means the peer has closed the connection, so the thread
					// ends here.
					if(bytesRead == 0)
                    {
                        Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + Thread.CurrentThread.Name + " readSize = 0\r\n");
                        if(socket != null)
                        {
                            try{
                                socket.Close();
                            } catch {}
                            socket = null;
                        }

                        OnDisconnect();
                        return; // Exit read loop. No more data to read.
                    }
                    // Counts the new bytes only after the end-of-stream check, which has already
                    // returned when nothing was read.
                    workBufferIdx += bytesRead;

                    while(true)
                    {
                        // We need maximally some bytes to determine the length fully
                        if(workBufferIdx < 5)
                        {
                            break;
                        }
                        // The delimiter at offset 0 is skipped without checking its value. ReadInt
                        // leaves off just past the length field, which is where the payload
                        // starts.
                        int off=1;
                        int bufferLength = Formatter.ReadInt(workBuffer, ref off);
                        if(bufferLength < 0)
                        {
                            throw new System.InvalidOperationException("Invalid message length received: " + bufferLength);
                        }

                        // No full packet read
                        if(bufferLength > workBufferIdx - off)
                        {
                            // Example: 5-byte header, length 100, but only 80 bytes buffered.
                            // Since 100 > 80 - 5, the loop waits for more data.
                            break;
                        }
                        else
                        {
                            // Full packet read, idenfity if it is a channel or a message
                            if(channelNameExpected == true)
                            {
                                // Only the first complete frame on an accepted channel is the
                                // name. OnAccept then sees the channel with Name already set, and
                                // ConnectEvent follows.
                                channelNameExpected = false;
                                // Read name of channel, (the first part of the channel name), the second part 
                                // is defined as same as the first part with "reply" appended
                                int offs1=off;
                                // The name is read from a separate offset copy, so off still marks
                                // the payload start for the frame-size step below.
                                name = Formatter.ReadString(workBuffer, ref offs1);    // Read name of channel, we need it in order to register with the channel administratior

                                // Registers this channel with its administrator, on the reader
                                // thread.
                                channelAdmin.OnAccept(this);
                                OnConnect();
                            }
                            else
                            {
                                // Only the payload is passed on; the header bytes before off are
                                // excluded.
                                OnMessageReceived(workBuffer, off, bufferLength);
                            }
                            // Slide the overlapping packets to the front of the buffer
                            workBufferIdx -= (bufferLength+=off);
                            if(workBufferIdx > 0)
                            {
                                // Source and destination overlap within the same array; Array.Copy
                                // handles this as if the source had been copied first.
                                Array.Copy(workBuffer, bufferLength, workBuffer, 0, workBufferIdx);
                            }
                            // Is set to false when the package we are looking for is read.
                            // This way it is possible to resyn in case of framing misses. (typically caused by unhandled exceptions)
                            lengthFieldRead = false;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Covers framing errors and any exception raised by event handlers on this thread.
                Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + Thread.CurrentThread.Name + " Error on receive: " + e.Message + "\r\n");
                if(socket != null)
                {
                    try{
                        socket.Close();
                    } catch {}
                    socket = null;
                }

                OnDisconnect();
            }
        }

	
		/// <summary>
		/// Receives OnAccept for channels created from accepted sockets.
		/// </summary>
		private ChannelTcpAdmin channelAdmin = null;           //!< Channel administrator. It keeps track of all channels created on a given host+port combination

        private string name;        //!< Name of channel. Used very little by PRIROLOR+
        private string remoteHostName=null; //!< In use when connecting, specifies who to connect to
        private int remotePort=0;   //!< In use when connecting, specifies which port to connect to

        private IFormatter formatter;       //!< The formatter to use for serializing the blob sent.

		private string localHostName=null;     //!< Once connected, specifies the local host
		private int localPort;          //!< Once connected, specifies the port number of the local host

		private Socket socket=null;                     //!< Local copy of handle. Used to both send and receive on.
        private Thread readThread=null;  //!< Read thread responsible for listening on socket in order to be able to send remoting calls as well as receive them

        private bool channelNameExpected=false;     //!< True while waiting for channel name to be read - only in use on channel where the other side connects. Makes it possible to limit the amount of parsing on the channel.

        private bool disposed=false;    //!< Tells if Dispose has been called on the object
        /// <summary>
        /// Volatile because Dispose writes it on another thread while the reader loop reads it on
        /// every pass.
        /// </summary>
        private volatile bool disposing=false;  //!< Tells that we are in the dispose process
        private bool fixedIP = false;           //!< If set, we want to keep sockets alive even down long periods to avoid new connections to be established

        #region Event handling
        public event EventHandler ConnectEvent;
        public event EventHandler DisconnectEvent;
        public event ChannelMessageDelegate MessageReceivedEvent;
        public event ChannelMessageDelegate MessageSentEvent;
        #endregion

        #region Timeout mechanisms
        TimerCallback timerDelegate;
        Timer timer;        //!< Timer used to determine when a port has timed out, due to connection problems, client application receiving data etc.
        private static System.Byte[] delimiterBytes = {delimiterByte};
        /// <summary>
        /// Chunk size for large sends and the size of each socket receive. It is also the spare
        /// room added whenever workBuffer grows.
        /// </summary>
        const int maxMessageLength = 65536;
        /// <summary>
        /// First byte of every frame written by Send; the reader skips it without checking its
        /// value.
        /// </summary>
        private const byte delimiterByte = 0x1b;
        #endregion
	}
}
