/*
 * Carries byte messages both ways over a UsbSocket, in the same frame format on either side: a
 * 0x1B byte, then a 4-byte length written by the IFormatter, then the payload. A channel is either
 * created by the caller and opened with Connect, or built by ChannelUsbAdmin around a socket it
 * has accepted. Either way a reader thread gathers received bytes into a growing buffer, cuts out
 * whole frames, and raises MessageReceivedEvent for each one. On the accepted side the first frame
 * carries the channel name, which triggers ChannelUsbAdmin.OnAccept and ConnectEvent. Close and
 * Dispose share Stop, which joins the reader thread and closes the socket.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Sockets;
using PRIROLOR.Platform.Communication;
using Microsoft.Win32;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
namespace PRIROLOR.BasicEnv.Communication
{
	/// <summary>
	/// Summary description for ChannelUsb.
	/// </summary>
	/// <remarks>
	/// <p>
	/// A channel USB can be used to establish 2-way full-duplex communication
	/// via USB
	/// </p>
	/// </remarks>
	public class ChannelUsb : IChannel, IDisposable
	{
		/// <summary>
		/// 65536 bytes: the largest piece Send passes to the socket in one call, and the size of
		/// the reader thread's receive buffer.
		/// </summary>
		private const int maxMessageLength = 65535+1;
		// number used to delimit messages (note this should not appear in any message)
		private const byte delimiterByte = 0x1B;

		#region ' Constructors '
		/// <summary>
		/// Initialize a new instance of the USB connection which will connect
		/// into a remote USB listener
		/// </summary>
		/// <param name="channelAdminUsb">Channel administration for USB</param>
		/// <param name="channelName"></param>
		/// <param name="remotePortNumber"></param>
		/// <param name="formatterUsb"></param>
		public ChannelUsb(ChannelUsbAdmin channelAdminUsb, string channelName, int remotePortNumber, IFormatter formatterUsb)
		{
			// Outgoing constructor: it only stores its arguments; no socket or reader thread
			// exists until Connect is called.
			if (channelAdminUsb == null)
				throw new ArgumentNullException("channelAdminUsb", "The channel USB adminstrator must be specified");
			if(formatterUsb == null)
				throw new ArgumentNullException("formatterUsb", "The formatter USB must be specified");
			//
			if(channelName == null && channelName.Length == 0)
				throw new ArgumentOutOfRangeException("Channel USB name must be specified" );
			// The administrator's listen port must equal the remote port given here, so a port of
			// 5 passed with an administrator built for port 6 throws.
			if(channelAdminUsb.ListenPort != remotePortNumber)
				throw new ArgumentOutOfRangeException("Channel USB administrator must be for same port as the channel");
			// The name is kept so that Connect can send it as the first frame to the remote side.
			this.channelAdminUsb = channelAdminUsb;
			name = channelName;
			remotePort = remotePortNumber;
			formatter = formatterUsb;
		}

		/// <summary>
		/// Initialize a new instance of the USB connection which accepts an
		/// incoming USB connection from {see cref="ChannelUsbAdmin"/>
		/// </summary>
		/// <param name="channelAdminUsb">Channel administration for USB</param>
		/// <param name="socket">USB socket to the remote server</param>
		/// <param name="formatter">The formatter used for the channel</param>
		internal ChannelUsb(ChannelUsbAdmin channelAdminUsb, UsbSocket socket, IFormatter formatter)
		{
			if (channelAdminUsb == null)
				throw new ArgumentNullException("channelAdminUsb", "The channel USB administrator must be specified");
			if(formatter == null)
				throw new ArgumentNullException("formatter", "The formatter must be specified");
			if(socket == null)
				throw new ArgumentNullException("socket", "UsbSocket must be specified");
			//

			this.channelAdminUsb = channelAdminUsb;

			// Accepted constructor: the socket is already connected, so the remote address and
			// port are taken from it.
			this.socket = socket;
			remoteHost = socket.RemoteAddress;
			remotePort = socket.RemotePort;
			this.formatter = formatter;
			// start a thread to read from the socket connection and assume the 
			// first message is the channel name.
			channelNameExpected = true;
			// The reader starts at once with channelNameExpected true, so the first complete frame
			// is read as the channel name and is not raised as a message.
			readThread = new Thread(new ThreadStart(this.ReaderThreadProcedure));
			readThread.Name = "CERemotingExtensions.ChannelUsb.ReaderThreadProcedure port: " + remotePort.ToString();
			readThread.Start();
		}
		#endregion

		#region ' Member fields '
		// {see cref="ConnectEvent"/>
		private EventHandler connectEvent;
		// {see cref="DisconnectEvent"/>
		private EventHandler disconnectEvent;
		// {see cref="MessageReceivedEvent"/>
		private ChannelMessageDelegate messageReceivedEvent;
		// {see cref="MessageSentEvent"/>
		private ChannelMessageDelegate messageSentEvent;
		
		// Channel administration for USB
		private ChannelUsbAdmin channelAdminUsb;	
		// {see cref="Name"/>
		private string name;
		// {see cref="RemoteHostName"/>
		private UsbAddress remoteHost;
		// {see cref="RemotePort"/>
		private int remotePort;
		// {see cref="Formatter"/>
		private IFormatter formatter;
		// socket connection to the remote host
		private UsbSocket socket;
		// reader thread present when a local host socket connection exists
		private Thread readThread;
		// indicates whether the channel name is expected in the next message
		private bool channelNameExpected;
		// value set to indicate that the connection is being disposed and as such would cause
		// the number of messages and bytes to be increases we do not want this to occur.
		private volatile bool disposing;
		// value to indicate that the channel has been freed
		private bool disposed;
		// value to indicate that the channel is closing and therefore don't allow any messages to complete
		private bool closing;
		/// <summary>
		/// Starts as true; in this class it is only read and written through
		/// UpdateLastCommunicationTime.
		/// </summary>
		private bool updateLastCommunicationTime =true;
		/// <summary>
		/// Delimiter to be used with each message, the delimiter byte is escaped if it appears in the formatted message
		/// </summary>
		private static byte[] delimiterBytes = new byte[] {delimiterByte};
		#endregion

		#region ' IChannel Members '
		#region "Events"
		/// <summary>
		/// A connection has been made to the remote host
		/// </summary>
		public event EventHandler ConnectEvent
		{
			// Synchronized on an instance accessor locks on this, the same monitor Stop takes, so
			// adding or removing handlers waits while Stop runs.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				connectEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				connectEvent -= value;
			}
		}
		/// <summary>
		/// Connection has been closed from the remote host
		/// </summary>
		public event EventHandler DisconnectEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				disconnectEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				disconnectEvent -= value;
			}
		}
		/// <summary>
		/// A message has been received from the remote host
		/// </summary>
		public event ChannelMessageDelegate MessageReceivedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				messageReceivedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				messageReceivedEvent -= value;
			}
		}
		/// <summary>
		/// A message has been sent to the remote host
		/// </summary>
		public event ChannelMessageDelegate MessageSentEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				messageSentEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				messageSentEvent -= value;
			}
		}
		#endregion
		#region "Methods"
		/// <summary>
		/// Release internal resources and finalize
		/// </summary>
		public virtual void Dispose()
		{
			// Take this object off the finalization queue to prevent finalization code for this 
			// object from executing a second time
			GC.SuppressFinalize(this);
			// The volatile disposing flag makes a second Dispose call do nothing; it is also part
			// of the reader loop's exit condition.
			if(!disposing)
			{
				disposing = true;
				Stop();// free managed and unmanged resources
				OnDisconnect();
			}
		}

		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		protected virtual void Dispose(bool disposing)
		{
			//We are not finializing so free the object 
			if(disposing)
			{
				// Check to see if Dispose has already been called.
				if(!disposed)
				{
					// This overload uses the separate disposed flag, so it runs Stop and
					// OnDisconnect once per instance regardless of the parameterless Dispose.
					disposed = true;
					Stop();// free managed and unmanged resources
					OnDisconnect();
				}
			}
		}
		/// <summary>
		/// Stop the transfer
		/// </summary>
		private void Stop()
		{
			// Both Stop and the event accessors lock this, so Stop runs under the same lock the
			// accessors take.
			lock(this)
			{
				// stop the threads
				if (readThread != null)
				{
					// Waits no more than 2000 ms for the reader thread; the reference is dropped
					// whether or not it has ended.
					readThread.Join(2000);
					readThread = null;
				}
				// stop the client socket connection
				if (socket != null)
				{
					socket.Close();
					Thread.Sleep(1000);//needed as the CF can take a while to close a socket
					socket = null;
				}
			}
			
		}

		/// <summary>
		/// Close this channel as the programme is finished with its use
		/// This is used to close the USB/WIFI server
		/// </summary>
		public virtual void Close()
		{
			try
			{
				// Once closing is set, OnMessageReceived and OnMessageSend raise no more events.
				closing = true;
				// Tracing is wrapped in a try with an empty catch so that a tracing failure cannot
				// stop the disconnect and Stop that follow.
				DebugPrint.Trace("Closing channelUSB thread: thread already stopped  Port: " + remotePort);
			}
			catch{}
				
			// Disconnect handlers run before Stop, while the socket is still set.
			OnDisconnect();
			Stop();					
		}
		#endregion
		#region "Properties"
		
		/// <summary>
		/// Remote port number
		/// </summary>
		public virtual int RemotePort
		{
			get{ return remotePort; }
		}
		/// <summary>
		/// Remote host name
		/// </summary>
		public virtual string RemoteHostName
		{
			// Returns the text of the address from Connect or from the accepted socket.
			get{ return remoteHost.ToString(); }
		}
		/// <summary>
		/// Transport message formatter used to read/write transport/protocol messages into a connection
		/// </summary>
		public virtual IFormatter Formatter
		{
			get{ return formatter; }
		}

		/// <summary>
		/// Local host name -
		/// Local host name not used for USB channnel yet
		/// </summary>
		public virtual string LocalHostName
		{
			// Always returns an empty string; this class keeps no local endpoint.
			get{ return""; }			
		}
		/// <summary>
		/// Local host port number -
		/// Local host name not used for USB channnel yet
		/// </summary>
		public virtual int LocalPort
		{
			// Always returns 0.
			get{ return 0;}
		}
		/// <summary>
		/// Name used for the channel
		/// </summary>
		public virtual string Name
		{
			get{ return name;}
		}
		/// <summary>
		/// Indicates whether the last communication time should be updated.  This can be set to false to stop the channel
		/// monitor shutting down the connection after an idle period.
		/// </summary>
		public virtual bool UpdateLastCommunicationTime
		{
			// When set to false, a channel monitor can tell from this value not to close the
			// channel after an idle period, as the summary states.
			get
			{
				return updateLastCommunicationTime;
			}
			set
			{
				updateLastCommunicationTime = value;
			}
		}
		#endregion
		#endregion
		#region ' Methods '
		/// <summary>
		/// Connect to a remote server socket using ActiveSync.  May never timeout or return if ActiveSync is not running.
		/// See http://msdn.microsoft.com/en-us/library/ms834407.aspx for the latest information. 
		/// </summary>
		/// <param name="remoteHost">Remote host for the connection</param>
		public virtual void Connect(String remoteHost)
		{
			// UsbAddress.Parse turns the string into an address before the typed overload runs.
			Connect(UsbAddress.Parse(remoteHost));
		}

		/// <summary>
		/// Connect to a remote server socket using ActiveSync.  May never timeout or return if ActiveSync is not running.
		/// See http://msdn.microsoft.com/en-us/library/ms834407.aspx for the latest information. 
		/// </summary>
		/// <param name="remoteHost">Remote host for the connection</param>
		public virtual void Connect(UsbAddress remoteHost)
		{
			// check whether the connection has already been established
			if (remoteHost == null)
				throw new ArgumentOutOfRangeException("Host must be specified");
			// A second Connect is refused while a socket exists; the failure path sets socket back
			// to null so Connect can be called again.
			if (socket != null)
				throw new InvalidOperationException("Already created a connection");
			this.remoteHost = remoteHost;
			//
			try
			{
				// create the socket and connect
				socket = new UsbSocket();

				// connect, then start a thread to read from the socket connection
				socket.Connect(remoteHost, remotePort);
                // The reader thread starts before the name is sent so that replies from the remote
                // side are read from the start.
                readThread = new Thread(new ThreadStart(this.ReaderThreadProcedure));
                readThread.Name = "CERemotingExtensions.ChannelUsb.ReaderThreadProcedure (connect) port: " + remotePort.ToString();
                readThread.Start();
                // From here on this side does not expect a name frame; only the accepting side
                // reads one.
                DebugPrint.Trace("Connecting channelUSB thread to Port: " + remotePort);
                // NOW Connected - send the channel name on to the remote host
                channelNameExpected = false;

                // Sized for every character at the platform's default character size plus 4 bytes,
                // on the assumption that WriteString adds at most a 4-byte prefix; count returns
                // the number of bytes actually written.
                byte[] buf = new byte[name.Length * Marshal.SystemDefaultCharSize + 4];
                int count = 0;
                formatter.WriteString(name, ref buf, ref count);
                // The name goes through Send, so it reaches the remote side as an ordinary framed
                // message.
                Send(buf, count);

                // signal that a connection has been made
                OnConnect();
            }
            catch(SocketException socketException)
            {
                try
                {
                    // The half-built socket is disposed, and errors from that are ignored, so that
                    // the original SocketException is the one reported, wrapped in
                    // NoConnectionException.
                    socket.Dispose();
                }
                catch(Exception) { }
                socket = null;
                // host not responding or invalid address etc
                throw new NoConnectionException("", socketException);
            }
        }
		/// <summary>
		/// Send a message on to the destination
		/// </summary>
		/// <param name="message">Message to be sent to the remote host</param>
		/// <param name="length">Length of the </param>
		public virtual void Send(byte[] message, int length)
		{
			// Nothing is sent, and no exception is thrown, before Connect or after Stop.
			if (socket == null)
				return;
			//
			int fmtCount = 0;
			int sendCount = 0;
            int bufCount = 0;

			byte[] txBuf = null;
			byte[] lenBuf = new byte[4];
			int i = 0;
			// For example, length 150000 gives numChunks 2 and lastChunkLen 18928; length 100
			// gives numChunks 0 and takes the single-buffer path below.
			int numChunks = length/maxMessageLength;
			int lastChunkLen = length%maxMessageLength;

			try
			{
				// Large message: the 5-byte header is sent alone, then the payload in 65536-byte
				// pieces, then any remainder. The receiver sees the same byte stream as for one
				// buffer.
				if( numChunks >0 ) //chunk
				{
					formatter.WriteInt(length,ref lenBuf,ref fmtCount);
					// One delimiter byte and four length bytes; the formatter is expected to have
					// written exactly 4 bytes into lenBuf.
					bufCount = 4+1;
					txBuf = new  byte[bufCount];
					txBuf[0]= delimiterByte;
					System.Array.Copy(lenBuf,0,txBuf,1,4);
					sendCount = socket.Send(txBuf,0,bufCount);
					//
					if (sendCount != bufCount)
						throw new InvalidOperationException(String.Format("Error - sent: {0} bytes, attempted to send: {1} bytes",sendCount, bufCount));
					//
					// Send to the remote host
					for(i=0;i<numChunks;i++)
					{
						bufCount = maxMessageLength;
						txBuf = new  byte[bufCount];

						// Piece i covers message bytes from i*65536 to i*65536+65535.
						System.Array.Copy(message,i*maxMessageLength,txBuf,0,maxMessageLength);
						sendCount = socket.Send(txBuf,0,bufCount);
					
						// chunk sending of data until complete
						if (sendCount != bufCount)
							throw new InvalidOperationException(String.Format("Error - sent: {0} bytes, attempted to send: {1} bytes",sendCount, bufCount));
							
					}
					//send remaining
					if( lastChunkLen != 0 )
					{
						// With length 65536 the remainder is 0, so only the header and one full
						// piece are sent.
						bufCount = lastChunkLen;
						txBuf = new  byte[bufCount];
						System.Array.Copy(message,numChunks*maxMessageLength,txBuf,0,lastChunkLen);
						sendCount = socket.Send(txBuf,0,bufCount);
						// chunk sending of data until complete
						if (sendCount != bufCount)
							throw new InvalidOperationException(String.Format("Error - sent: {0} bytes, attempted to send: {1} bytes",sendCount, bufCount));				
						
					}
					// Sent handlers are called once with the whole message, not once per piece.
					OnMessageSend(message, 0, length);	
				}
				else //no chunk send normal
				{
					// A length of 0 sends nothing and raises no MessageSentEvent.
					if(length > 0)
					{
						formatter.WriteInt(length,ref lenBuf,ref fmtCount);
						// For example, length 100 builds a 105-byte buffer: 0x1B at index 0,
						// length bytes at 1..4, payload from index 5.
						bufCount = 4+1 +length;
						txBuf = new  byte[bufCount];
						txBuf[0]= delimiterByte;
						System.Array.Copy(lenBuf,0,txBuf,1,4);
						System.Array.Copy(message,0,txBuf,5,length);

						sendCount = socket.Send(txBuf,0,bufCount);

						if (sendCount != bufCount)
							throw new InvalidOperationException(String.Format("Error - sent: {0} bytes, attempted to send: {1} bytes",sendCount, bufCount));

						// A short send throws InvalidOperationException, which the SocketException
						// handler below does not catch, so only a full send reaches this event.
						OnMessageSend(message, 0, length);	
					}
				}
				//
			}			
			catch(SocketException)
			{
				// Closes the channel when it's not possible to communicate with the remote host
				Close();
			}
		}
		#endregion ' Methods '

		#region '  Helper methods '
		protected virtual void OnDisconnect()
		{
			if (disconnectEvent !=null)
			{
				// Each handler is called in turn; if one throws, the exception leaves this method
				// and later handlers are not called.
				Delegate[] invocationList = (Delegate[])disconnectEvent.GetInvocationList();
				if (invocationList != null)
				{ 
					foreach(Delegate del in invocationList)
						((EventHandler)del)(this,EventArgs.Empty);
				}
			}
		}

		protected virtual void OnConnect()
		{
			// Unlike OnDisconnect, this calls the multicast delegate directly.
			if (connectEvent !=null)
				connectEvent(this,EventArgs.Empty);
		}		

		protected virtual void OnMessageReceived(byte[] buffer, int offset, int length)
		{
			if (!closing)
			{
				if (messageReceivedEvent !=null)
				{
					// The slice is copied because the reader reuses and shifts its msg buffer, so
					// handlers get their own array.
					byte[] copyBuf = new byte[length];
					System.Array.Copy(buffer, offset, copyBuf, 0, length);
					// closing is checked again after the copy because Close can be called from
					// another thread in the meantime.
					if (!closing)
						messageReceivedEvent(this, new ChannelMessageEventArgs(copyBuf));
				}
			}
		}
		protected virtual void OnMessageSend(byte[] buffer, int offset, int length)
		{
			if (!closing)
			{
				if (messageSentEvent !=null)
				{
					// Handlers get a copy, so changes they make do not reach the caller's buffer.
					byte[] copyBuf = new byte[length];
					System.Array.Copy(buffer, offset, copyBuf, 0, length);
					messageSentEvent(this, new ChannelMessageEventArgs(copyBuf));
				}
			}
		}
		#endregion ' Helper methods '

		#region ' Thread methods '
		/// <summary>
		/// Thread procedure reads messages off the connection
		/// </summary>
		private void ReaderThreadProcedure()
		{
			try
			{
                // msg holds bytes received but not yet parsed; msgLen is how many of them are
                // valid.
                byte[] buf = new byte[maxMessageLength];
                byte[] msg = null;
                int msgLen = 0;
                int recvCount = 0;

                // The loop exits only when both disposing and closing are set; otherwise the
                // thread ends through a return on disconnect or through the outer catch.
                while (!disposing || !closing)
                {
                    try
                    {
                        // Blocks until data arrives; it returns at most 65536 bytes at a time, and
                        // 0 when the remote side closes.
                        recvCount = socket.Receive(buf, 0, buf.Length);

                        // grow the message buffer according to the data actually received
                        int needed = msgLen + recvCount;
                        // Grows to the larger of the bytes needed and double the old size. For
                        // example, msgLen 60000 in a 65536-byte buffer plus 10000 received bytes
                        // needs 70000, so the new size is 131072.
                        if (msg == null || needed > msg.Length)
                        {
                            int newSize = Math.Max(needed, msg == null ? buf.Length : msg.Length * 2);
                            byte[] grown = new byte[newSize];
                            if (msg != null && msgLen > 0)
                                System.Array.Copy(msg, 0, grown, 0, msgLen);
                            msg = grown;
                        }

                        // New bytes are appended after the valid bytes not yet parsed.
                        System.Array.Copy(buf, 0, msg, msgLen, recvCount);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        // forcibly closed by remote host
                        OnDisconnect();
                        return;
                    }
                    //
                    if (recvCount == 0)
                    {
                        // closed by remote host
                        OnDisconnect();
                        return;
                    }
                    //
                    msgLen += recvCount;
                    // Cuts out every complete frame now held in the buffer, because one receive
                    // can hold several frames or part of one.
                    while (true)
                    {
                        // At least 5 bytes, the delimiter and the length field, are needed before
                        // the length can be read.
                        if (msgLen < 5)
                            break;

                        // Starts at index 1, which skips the delimiter byte without checking its
                        // value; ReadInt moves i to the first payload byte.
                        int i = 1;
                        int dataLen = formatter.ReadInt(msg, ref i);

                        // A negative length ends the reader, after raising the disconnect event.
                        if (dataLen < 0)
                        {
                            // invalid length received from remote host
                            OnDisconnect();
                            return;
                        }

                        // The payload is not all here yet, so the loop waits for the next receive.
                        if (dataLen > msgLen - i)
                            break;

                        // On an accepted channel the first frame is taken as the name and is not
                        // raised as a message.
                        if (channelNameExpected)
                        {
                            channelNameExpected = false;

                            // A copy of the index is used so that i still marks the payload start
                            // when the frame is removed below.
                            int index2 = i;
                            name = formatter.ReadString(msg, ref index2);

                            // The administrator raises AcceptEvent on this reader thread before
                            // the channel's own ConnectEvent.
                            channelAdminUsb.OnAccept(this);
                            OnConnect();
                        }
                        else
                        {
                            OnMessageReceived(msg, i, dataLen);
                        }

                        // Removes the frame by moving the rest to the front. For example, i 5,
                        // dataLen 100 and msgLen 250 leave 145 bytes at index 0.
                        msgLen -= dataLen + i;
                        if (msgLen > 0)
                            System.Array.Copy(msg, dataLen + i, msg, 0, msgLen);
                    }
                }
            }
            // SocketException is a problem for compact framework, we receive a "CLR has accured a problem message,
            // returning to default SPI driver"
            catch (Exception ex)
			{
				// Writes the time, message and stack trace to the kernel debug output; the thread
				// then ends without raising DisconnectEvent.
				Kernel.NKDbgPrintfW(DateTime.Now.ToLongTimeString() + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
#endregion ' Thread methods '
    }

}
