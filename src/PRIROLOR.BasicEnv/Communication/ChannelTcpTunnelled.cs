using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using System.Text;


namespace PRIROLOR.BasicEnv.Communication
{
	/// <summary>
	/// A .NET TCP based communication channel
	/// </summary>
    public class ChannelTcpTunnelled : IChannel, IDisposable
    {
		/// <summary>
		/// Largest chunk Send writes in one socket call, size of the reader's fixed receive buffer,
		/// and the starting size EnsureCapacity grows from.
		/// </summary>
		private const int maxMessageLength = 65536;
		/// <summary>
		/// Written as the first byte of every frame; the reader starts its length read at offset 1,
		/// just past this byte.
		/// </summary>
		private const byte delimiterByte = 27;

		/// <summary>
		/// Event raised when channel connects
		/// </summary>
		public event EventHandler ConnectEvent;

		/// <summary>
		/// Event raised when channel disconnects
		/// </summary>
		public event EventHandler DisconnectEvent;

		/// <summary>
		/// Event raised when a message is received on the channel
		/// </summary>
		public event ChannelMessageDelegate MessageReceivedEvent;

		/// <summary>
		/// Event raised when a message is sent on the channel
		/// </summary>
		public event ChannelMessageDelegate MessageSentEvent;

		/// <summary>
		/// Gets the name of the channel.
		/// </summary>
		public virtual string Name
		{
			get;
			private set;
		}


		/// <summary>
		/// Gets the remote port the channel is associated with.
		/// </summary>
		public virtual int RemotePort
		{
			get;
            private set;
        }

		/// <summary>
		/// Gets the name of the remote host computer.
		/// </summary>
		public virtual string RemoteHostName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the formatter used by the channel
		/// </summary>
		public virtual IFormatter Formatter
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the hostname of the local computer endpoint of the TCP connection
		/// </summary>
		public virtual string LocalHostName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the port of the local computer endpoint of the TCP connection
		/// </summary>
		public virtual int LocalPort
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the flag which controls whether or not the last communication time is updated
		/// when messages are sent or received.
		/// Normally it should be <c>true</c>.
		/// </summary>
		public virtual bool UpdateLastCommunicationTime
		{
			get;
			set;
		}


		//Charged with communicating to remote host to set up the http tunnel
		private void EstablishTunnel(Socket socket)
		{
			// Build the request
			string tunnelRequest =
                "CONNECT 127.0.0.1:" + RemotePort + " HTTP/1.0\r\n" +
				"Host: " + RemoteHostName + "\r\n" +
				"User-agent: CERemotingExtensions/1.0\r\n\r\n";

			// Convert request to bytes
			byte[] bodyBuffer = Encoding.ASCII.GetBytes(tunnelRequest);
			
			// Send the request.
			int bytesSent = 0;
			// Any send failure is reported as SocketException 10061, the same code used for a
			// wrong reply, so Connect sees one socket error kind for every tunnel failure.
			try
			{
				// Socket.Send may write fewer bytes than asked, so the loop resends from bytesSent
				// until the whole request is out.
				while(bytesSent < bodyBuffer.Length)
				{
					bytesSent += socket.Send(bodyBuffer, bytesSent, bodyBuffer.Length - bytesSent, SocketFlags.None);
				}
			}
			catch (Exception)
			{
				throw new SocketException(10061);
			}

			// Read the response.
			try
			{
				// The tunnel reply must match this text exactly; the buffer is sized to it so the
				// single Receive cannot take channel data that follows the reply.
				string expectedResponse =
					 "HTTP/1.0 200 Connection established\r\n" +
                     "Proxy-agent: HttpTunnel/1.0\r\n\r\n";
				bodyBuffer = new byte[expectedResponse.Length];
				int bytesRead = socket.Receive(bodyBuffer, 0, bodyBuffer.Length, SocketFlags.None);
				// Only the bytes this one Receive returned are compared, so any shorter or
				// different reply throws.
				if(Encoding.ASCII.GetString(bodyBuffer, 0, bytesRead) != expectedResponse)
				{
					throw new SocketException(10061);
				}
			}
			catch (Exception)
			{
				// This catch also rewraps the mismatch thrown just above, so callers always get
				// code 10061.
				throw new SocketException(10061);
			}
		}

		/// <summary>
		/// Enables TCP keepalive so a silent dead peer is eventually reported as a receive error,
		/// and sets DontLinger to 0; called once the socket is connected, by both the accepting
		/// constructor and Connect.
		/// </summary>
		private void SetKeepAlive()
		{
			//Set the keepalive flag with System::Net::Sockets::Socket::SetSocketOption (Windows CE doesn't have System::Net::Sockets::Socket::SetKeepaliveValue)
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, 0);
		}

		/// <summary>
		/// Instantiates a new instance of this class
		/// </summary>
		/// <param name="channelAdmin">The TCP server administrator</param>
		/// <param name="socket">The channel underlying socket</param>
		/// <param name="formatter">The channel formatter</param>
		internal ChannelTcpTunnelled(ChannelTcpTunnelledAdmin channelAdmin, Socket socket, IFormatter formatter, bool fixedIP)
        {
			// Used by the admin's listen thread for each accepted socket: endpoints come from the
			// socket, Name stays unset until the peer's first frame, and the reader thread starts
			// before the constructor returns. Init runs before the null check, so a null admin or
			// formatter is reported ahead of a null socket.
			this.fixedIP = fixedIP;
			Init(channelAdmin, formatter);
			if (socket == null)
			{
				throw new ArgumentNullException("socket", "Socket must be specified");
			}
			this.socket = socket;

			//Get remote address and port
			IPEndPoint remote = (IPEndPoint)socket.RemoteEndPoint;
			RemoteHostName = remote.Address.ToString();
			RemotePort = remote.Port;

			//Get local address and port
			remote = (IPEndPoint)socket.LocalEndPoint;
			if (remote != null)
			{
				LocalHostName = remote.Address.ToString();
				LocalPort = remote.Port;
			}

			//Disable send delay and set keepalive
			socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);
			SetKeepAlive();

			// The peer that called Connect sends its name as the first frame; the reader stores it
			// in Name, then calls channelAdmin.OnAccept and OnConnect, so the channel is announced
			// only after that frame arrives.
			channelNameExpected = true;

            // The channel is connected
			readThread = new Thread(new System.Threading.ThreadStart(ReaderThreadProcedure));
			readThread.Name = "ChannelTcpTunnelled, remote host " + this.RemoteHostName + ":" + this.RemotePort;
            readThread.Start();
		}

        /// <summary>
        /// Port the CONNECT request is sent to on the remote host, while RemotePort is the port the
        /// tunnel is asked to forward to; defaults to 80 and must be set before Connect to take
        /// effect.
        /// </summary>
        ushort tunnelPort = 80;
        public ushort TunnelPort { get { return tunnelPort; } set { tunnelPort = value; } }

 		/// <summary>
		/// Instantiates an instance of this class
		/// </summary>
		/// <param name="channelAdmin">The channel administrator</param>
		/// <param name="name">The channel name</param>
		/// <param name="remotePort">The TCP port to connect to</param>
		/// <param name="formatter">The channel formatter</param>
		public ChannelTcpTunnelled(ChannelTcpTunnelledAdmin channelAdmin, string name, int remotePort, IFormatter formatter, bool fixedIP)
        {
			// Builds an unconnected outgoing channel; no socket or reader thread exists until
			// Connect. remotePort must equal the admin's ListenPort, so this side's listener and
			// the forwarded target share one port number.
			this.fixedIP = fixedIP;
			Init(channelAdmin, formatter);
			if (name == null || name.Length == 0)
			{
				throw new ArgumentOutOfRangeException("Channel name must be specified");
			}
			if (channelAdmin.ListenPort != remotePort)
			{
				throw new ArgumentOutOfRangeException("Channel administrator must be for same port as the channel");
			}
			Name = name;
			RemotePort = remotePort;
		}

        public ChannelTcpTunnelled(ChannelTcpTunnelledAdmin admin, string name, int remotePort, ushort tunnelPort, IFormatter formatter, bool fixedIP)
            : this(admin, name, remotePort, formatter, fixedIP)
        {
            // Runs after the chained constructor, replacing the default tunnel port of 80.
            this.tunnelPort = tunnelPort;
        }


        // Performs the initial phase of construction, by overwriting fields
		private void Init(ChannelTcpTunnelledAdmin channelAdmin, IFormatter formatter)
		{
			// Shared first step of both constructors; it also assigns delimiterBytes, which is
			// static, so every new channel replaces it with an equal one-byte array.
			if (channelAdmin == null)
			{
				throw new ArgumentNullException("channelAdmin", "The channel adminstrator must be specified");
			}
			if (formatter == null)
			{
				throw new ArgumentNullException("formatter", "The formatter must be specified");
			}
			this.channelAdmin = channelAdmin;
			this.Formatter = formatter;
			disposed = false;
			UpdateLastCommunicationTime = true;
			delimiterBytes = new byte[]{delimiterByte};
		}

		/// <summary>
		/// Connect channel to remote host
		/// </summary>
		/// <param name="remoteHostName">The remote host to connect to</param>
		public virtual void Connect(string remoteHostName)
		{
			if (remoteHostName == null || remoteHostName.Length == 0)
			{
				throw new ArgumentOutOfRangeException("Hostname must be specified");
			}
			if (this.socket != null)
			{
				throw new InvalidOperationException("Already created a connection");
			}

			if (remoteHostName != "127.0.0.1")
			{
				bool ipaddress = true;
				try
				{
					IPAddress.Parse(remoteHostName);
				}
				catch (System.FormatException)
				{
					ipaddress = false;
				}
				if (!ipaddress)
				{
					try
					{
						remoteHostName = Dns.GetHostEntry(remoteHostName).AddressList[0].ToString();
					}
					catch{}
				}
			}
			this.RemoteHostName = remoteHostName;
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try
			{
                DateTime now = DateTime.Now;
                PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(now.ToString("HH:mm:ss.ff ") + "ChannelTcpTunneled Socket.Connect to :" + remoteHostName + "\r\n");

				// The socket goes to tunnelPort, not RemotePort; RemotePort appears only inside
				// the CONNECT request sent by EstablishTunnel.
				socket.Connect(new IPEndPoint(IPAddress.Parse(remoteHostName), tunnelPort));
                   
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);
				SetKeepAlive();
				IPEndPoint bindPoint = (IPEndPoint)socket.LocalEndPoint;
				if (bindPoint != null)
				{
					LocalHostName = bindPoint.Address.ToString();
					LocalPort = bindPoint.Port;
				}
                EstablishTunnel(socket); // negotiate a remote connection to to remoteHostName:Port
            }
			catch (SocketException sockEx)
			{
				// Both failure paths drop the socket, leaving socket null so the "already created"
				// check allows a later Connect.
				this.socket.Close();
				this.socket = null;
                throw new NoConnectionException("", sockEx);
			}
			catch (FormatException)
			{
				this.socket.Close();
				this.socket = null;
				throw new NoConnectionException("", new SocketException(10061));
			}

            // so that reader thread doesn't receive the machine name during the connect:
            readThread = new Thread(new System.Threading.ThreadStart(ReaderThreadProcedure));
            readThread.Name = "CTcpT.Connect, remote host " + remoteHostName + ":" + RemotePort;
            readThread.Start();

            // This end sends a name rather than expecting one, so its reader never treats an
            // incoming frame as a name.
            channelNameExpected = false;
			// Send channel name
			byte [] nameBytes = new byte[Name.Length * System.Runtime.InteropServices.Marshal.SystemDefaultCharSize + 4];
			int offset = 0;
			Formatter.WriteString(Name, ref nameBytes, ref offset);
			Send(nameBytes, offset);
			// ConnectEvent is raised only after the name frame has been handed to Send.
			OnConnect();
		}

		/// <summary>
		/// Send data from a specified position in the buffer
		/// </summary>
		/// <param name="message">Buffer containing the data to send</param>
		/// <param name="length">Length (bytes) to send</param>
		public virtual void Send(byte[] message, int length)
		{
			int sendOffset = 0;
			int sendLength = 0;
			int sentBytes = 0;
			byte[] sendMessage = null;
			// 4 byte buffer to hold length
			byte[] lengthBytes = new byte[4];

			// Example: length 150000 gives splitLength 2 and lastSendLength 18928, so a 5-byte
			// header carrying 150000 goes first, then two 65536-byte chunks and an 18928-byte
			// tail, which the receiver reads as one frame. Length 100 gives one 105-byte frame;
			// length 0 sends nothing and raises no event.
			int splitLength = length / maxMessageLength;
			int lastSendLength = length % maxMessageLength;

			// If more than max message to send, split into max messages and 
			// send, followed by the remainder message.
			if (splitLength > 0)
			{
				try
				{
					// Send length of incoming message
					Formatter.WriteInt(length, ref lengthBytes, ref sendOffset);
					// The header carries the full message length, not a chunk length, and is sent
					// alone; the chunks that follow are raw payload with no delimiter or length of
					// their own.
					sendLength = 4 + 1;
					sendMessage = new byte [sendLength];
					// Put in delimiter byte
					sendMessage[0] = delimiterByte;
					// Copy in the length
					Array.Copy(lengthBytes, 0, sendMessage, 1, 4);
					// Send the length prefix, length is 5
					sentBytes = socket.Send(sendMessage, 0, sendLength, SocketFlags.None);

                    // A short write is not retried; the InvalidOperationException is not caught in
                    // this method and reaches the caller.
                    if (sentBytes != sendLength)
                    {
                        throw new InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentBytes, sendLength));
                    }
					
					// Send the messages in max sizes
					for (int i = 0; i < splitLength; i++) // Send the split lengths
					{
						sendLength = maxMessageLength;
						sendMessage = new byte [sendLength];
						Array.Copy(message, i * maxMessageLength, sendMessage, 0, maxMessageLength);
						sentBytes = socket.Send(sendMessage, 0, sendLength, SocketFlags.None);

                        if (sentBytes != sendLength)
                        {
                            throw new InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentBytes, sendLength));
                        }
					}

					if(lastSendLength > 0)
					{
						sendLength = lastSendLength;
						sendMessage = new byte [sendLength];
						Array.Copy(message, splitLength * maxMessageLength, sendMessage, 0, lastSendLength);
						sentBytes = socket.Send(sendMessage, 0, sendLength, SocketFlags.None);

                        if (sentBytes != sendLength)
                        {
                            throw new InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentBytes, sendLength));
                        }
					}
					
					// MessageSentEvent fires once for the whole message, after every chunk is
					// written.
					OnMessageSend(message, 0, length);
				}
				catch (SocketException e)
				{
                    // On the split path a socket failure closes the channel, raising
                    // DisconnectEvent, instead of propagating the exception.
                    System.Diagnostics.Trace.WriteLine(e.Message);
					Close();
				}
			}
			else if (length > 0)
			{
				try
				{
					Formatter.WriteInt(length, ref lengthBytes, ref sendOffset);
					// A small message is copied behind its header so delimiter, length and payload
					// go out in a single socket call.
					sendLength = 5 + length;
					sendMessage = new byte [sendLength];
					sendMessage[0] = delimiterByte;
					Array.Copy(lengthBytes, 0, sendMessage, 1, 4);
					Array.Copy(message, 0, sendMessage, 5, length);

					sentBytes = socket.Send(sendMessage, 0, sendLength, SocketFlags.None);

                    if (sentBytes != sendLength)
                    {
                        throw new InvalidOperationException(string.Format("Error - sent: {0} bytes, attempted to send: {1} bytes", sentBytes, sendLength));
                    }
				}
				catch (NullReferenceException) // socket closed
				{
					// socket is null after Close, which surfaces here as NullReferenceException;
					// MessageSentEvent below is still raised for this message.
					Close();
				}
				OnMessageSend(message, 0, length);
			}
		}

        /// <summary>
        /// Closes the channel
        /// </summary>
        public virtual void Close()
        {
            // Callable from any thread and more than once: the lock serialises it with Dispose and
            // CloseSocket, errors from the socket and thread calls are swallowed, and the reader
            // thread is aborted unless Close runs on that thread itself. DisconnectEvent is raised
            // on every call, even when already closed.
            try
            {
                lock (this)
                {
                    try
                    {
                        if (this.socket != null)
                        {
                            this.socket.Shutdown(SocketShutdown.Both);
                            this.socket.Close();
                        }
                        // Besides this flag, closing the socket makes a blocked Receive in the
                        // reader fail, which also ends that thread through one of its error paths.
                        stopReading = true; // so that the reader thread terminates
                    }
                    catch { }

                    this.socket = null;

                    try
                    {
                        if (this.readThread != null && readThread.ThreadId != Thread.CurrentThread.ThreadId)
                        {
                            readThread.Abort();
                        }
                    }
                    catch { }

                    this.readThread = null;
                }
            }
            finally
            {
                // Must always ensure DisconnectEvent is raised
                OnDisconnect();
            }
        }

		/// <summary>
		/// Dispose the object via an explicit 'close'
		/// </summary>
        public virtual void Dispose()
		{
			// To ensure this object cannot have its finalizer called AFTER
			// its disposed already:
			GC.SuppressFinalize(this);
			this.Dispose(true);
		}

		/// <summary>
		/// Dispose of the object
		/// </summary>
        /// <param name="disposing">true to dispose managed objects, false otherwise</param>
        protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				// The disposed flag makes repeated Dispose calls no-ops; Close itself can still be
				// called directly.
				if (disposing && !disposed)
				{
					disposed = true;
					Close();
				}
			}
		}

		protected virtual void OnDisconnect()
		{
			if(DisconnectEvent != null)
			{
				DisconnectEvent(this, EventArgs.Empty);
			}
		}

		protected virtual void OnConnect()
		{
			if(ConnectEvent != null)
			{
				ConnectEvent(this, EventArgs.Empty);
			}
		}

		protected virtual void OnMessageReceived (byte[] buffer, int offset, int length)
		{
			// The payload is copied out because the reader reuses and slides its buffer right
			// after this returns; with no subscribers nothing is copied.
			if(MessageReceivedEvent != null)
			{
				byte[] message = new byte[length];
				Array.Copy (buffer, offset, message, 0, length);
				MessageReceivedEvent(this, new ChannelMessageEventArgs (message));
			}
		}

        // From send, occurs send has successfully sent buffer to write queue
		protected virtual void OnMessageSend (byte[] buffer, int offset, int length)
		{
			// Handlers get a new array sized exactly to the message, separate from the caller's
			// buffer.
			if (MessageSentEvent != null)
			{
				byte[] message = new byte[length];
				Array.Copy (buffer, offset, message, 0, length);
				MessageSentEvent(this, new ChannelMessageEventArgs (message));
			}
		}

		/// <summary>
		/// Close the Tcp socket
		/// </summary>
		private void CloseSocket ()
		{
			//Shutdown()and close the socket
			lock (this)
			{
				// Shutdown path of the reader thread: unlike Close it neither aborts the thread,
				// which returns right after, nor sets stopReading; it still raises
				// DisconnectEvent, outside the lock.
				try
				{
					if (this.socket != null)
					{
						this.socket.Shutdown(SocketShutdown.Both);
						this.socket.Close();
					}
				}
				catch {}
				this.socket = null;
			}
			OnDisconnect();
		}

        // Reader thread procedure, listens for incoming data
		private void ReaderThreadProcedure()
		{
            // largeMessagePart holds received bytes whose first bufferValidPosition are valid;
            // after each Receive every complete frame at its front is dispatched. messageBuffer is
            // only the fixed landing area for one Receive, while largeMessagePart grows to fit a
            // frame of any length, including one Send split into chunks.
            try
            {
                //Let's read some data
                byte[] messageBuffer = new byte[maxMessageLength];
                byte[] largeMessagePart = null;
                int bufferValidPosition = 0;
                int thisReadLength = 0;

                // Read until stop reading flag is set
                while (!stopReading)
                {
                    try
                    {
                        // Receive blocks until data arrives; reading into the fixed buffer first
                        // means largeMessagePart grows only by what actually arrived.
                        thisReadLength = socket.Receive(messageBuffer, 0, messageBuffer.Length, SocketFlags.None);
                        // Grow the buffer as data actually arrives
                        largeMessagePart = EnsureCapacity(largeMessagePart, bufferValidPosition + thisReadLength);
                        // Copy rest of data into buffer
                        Array.Copy(messageBuffer, 0, largeMessagePart, bufferValidPosition, thisReadLength);
                    }
                    catch (NullReferenceException)
                    {
                        // socket is null after Close or CloseSocket, so the thread ends here
                        // without raising DisconnectEvent again.
                        Debug.Trace(Debug.TraceLevel.Info, "Socket closed");
                        return;
                    }
                    catch (SocketException e)
                    {
                        Debug.Trace(Debug.TraceLevel.Error, "Socket error: {0} on receive - {1}", e.ErrorCode, e.Message);
                        this.CloseSocket();
                        return;
                    }

                    if (thisReadLength == 0)
                    {
                        this.CloseSocket();
                        Debug.Trace("Socket error: read 0");
                        return; // the other side has registered a disconnect
                    }
                    bufferValidPosition += thisReadLength;

                    // Read message out of buffer
                    while (true)
                    {
                        // 5 bytes is minimum read ( one byte for delimiter, int for length) - dispatch any message read
                        if (bufferValidPosition >= 5)
                        {
                            // The length field starts after the delimiter at offset 1; msgLenPos
                            // is passed by ref and afterwards used as the start of the payload.
                            int msgLenPos = 1;
                            int messageLength = this.Formatter.ReadInt(largeMessagePart, ref msgLenPos);
                            if (messageLength < 0)
                            {
                                Debug.Trace(Debug.TraceLevel.Error, "Invalid message length {0} on receive", messageLength);
                                this.CloseSocket();
                                return;
                            }
                            // Worked case: with 12 valid bytes, msgLenPos 5 and a length of 7, the
                            // frame is complete, is dispatched, and bufferValidPosition drops to
                            // 0; with a length of 8 the loop breaks and waits for more data.
                            if (messageLength <= bufferValidPosition - msgLenPos)
                            {
                                // Only the first complete frame on an accepting channel is taken
                                // as the peer's name; it never reaches MessageReceivedEvent.
                                if (this.channelNameExpected) // remote host name expected first:
                                {

                                    int p=msgLenPos;
                                    this.channelNameExpected = false;
                                    this.Name = Formatter.ReadString(largeMessagePart, ref p);
                                    channelAdmin.OnAccept(this);
                                    this.OnConnect();
                                }
                                else // a normal message to be delivered
                                {
                                    this.OnMessageReceived(largeMessagePart, msgLenPos, messageLength);
                                }
                                // decrement the read length 
                                bufferValidPosition -= (messageLength + msgLenPos);

                                // Slide overread data to front of buffer
                                if (bufferValidPosition > 0)
                                {
                                    // Moves the leftover bytes of the next frame to offset 0 so
                                    // the next pass can again read its length at offset 1.
                                    Array.Copy(largeMessagePart, messageLength + msgLenPos, largeMessagePart, 0, bufferValidPosition);
                                }
                            }
                            else
                            {
                                // Break from loop if we don't have enough data anymore.  Read more data.
                                break;
                            }
                        }
                        else
                        {
                            // Break from loop if we don't have enough data anymore.  Read more data.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, including one thrown by an event handler during dispatch,
                // ends the reader and disconnects the channel.
                Debug.Trace("Socket exception " + e.ToString());
                this.CloseSocket();
            }
		}

		// Returns a buffer holding at least the required number of bytes, keeping existing content
		private static byte[] EnsureCapacity(byte[] buffer, int required)
		{
			// Example: required 70000 with a null buffer doubles 65536 to 131072; a 65536-byte
			// buffer needing 60000 is returned unchanged. Above int.MaxValue / 2 the size jumps
			// straight to required so doubling cannot overflow, and the whole old buffer is
			// copied, not just its valid part.
			if (buffer != null && buffer.Length >= required)
			{
				return buffer;
			}
			int size = (buffer == null) ? maxMessageLength : buffer.Length;
			while (size < required)
			{
				size = (size > int.MaxValue / 2) ? required : size * 2;
			}
			byte[] grown = new byte[size];
			if (buffer != null)
			{
				Array.Copy(buffer, 0, grown, 0, buffer.Length);
			}
			return grown;
		}

		#region Private vars
		/// <summary>
		/// volatile because Close writes it on another thread while the reader loop polls it.
		/// </summary>
		private volatile bool stopReading = false; // so that reader thread can be shutdown

		private static byte[] delimiterBytes;

		private ChannelTcpTunnelledAdmin channelAdmin;

		private Socket socket;

        private Thread readThread;

        /// <summary>
        /// Set true only by the accepting constructor; read and cleared by the reader thread when
        /// the name frame arrives.
        /// </summary>
        private bool channelNameExpected;

		private bool disposed;

		private bool fixedIP = false;

		#endregion

    }
}
