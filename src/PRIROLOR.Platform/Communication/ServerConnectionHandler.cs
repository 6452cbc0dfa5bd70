/*
 * Accepts TCP connections on one port and serves them one at a time. The constructor starts a
 * background thread that blocks in AcceptSocket, wraps each socket in a ChannelTcp with a new
 * BinaryFormatter, and then waits on the disconnected event before it accepts again.
 * AcceptEventHandler, subscribed to the inherited AcceptEvent, stores the channel in the shared
 * channel field, registers it with RemotingAdmin and raises ConnectEvent. The channel's disconnect
 * raises DisconnectEvent, clears that field and releases the thread. Dispose stops the listener;
 * if the thread is blocked in AcceptSocket, that call then throws and the thread exits.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIROLOR.Platform.Communication;

namespace PRIROLOR.Platform.Communication
{
	public class ServerConnectionHandler : ChannelTcpAdmin, IDisposable
	{
		public event EventHandler ConnectEvent;
		public event EventHandler DisconnectEvent;

		int port;
		PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread;
		TcpListener listener;
		AutoResetEvent disconnected;
		AutoResetEvent connected;
		IChannel channel;
		bool fixedIP;
	
		public ServerConnectionHandler(int port, bool fixedIP)
			: base(port,fixedIP)
		{
			this.port=port;
			this.fixedIP=fixedIP;
			disconnected=new AutoResetEvent(false);
			connected=new AutoResetEvent(false);
			// Handle accepted connections
			AcceptEvent+=new AcceptDelegate(AcceptEventHandler);
			// For test prupose, we can disallow the listener thread..
			string listenerThread=ConfigurationManager.AppSettings["CERemotingListener"];
			// If the CERemotingListener app setting is "no", in any letter case, the constructor
			// returns here before the thread starts, so no connection is ever accepted and
			// OnStartListen is not called.
			if (listenerThread!=null && listenerThread.ToLower()=="no") return;
			// Start listening for an accept notice via a background thread
			thread=new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(ListenThreadProgram));
			thread.Name="CERemoting.ServerConnectionHandler.ListenThreadProgram port: "+port;
			thread.Start();
			OnStartListen();
		}

		public override bool Listening
		{
			get
			{
				PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")
                    + @"ServerConnectionHandler.Listening is not implemented" + "\r\n");
                throw new InvalidOperationException
                    ("ServerConnectionHandler.Listening is not implemented");
			}
		}
		public override int ListenPort
		{
			get
			{
				PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")
                    + @"ServerConnectionHandler.ListenPort is not implemented" + "\r\n");
                throw new InvalidOperationException
                    ("ServerConnectionHandler.ListenPort is not implemented");
			}
		}

		public override void StartListen()
		{
			PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")
                + @"ServerConnectionHandler.StartListen is not implemented" + "\r\n");
            throw new InvalidOperationException
                ("ServerConnectionHandler.StartListen is not implemented");
		}

		public override void StopListen()
		{
			PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")
                + @"ServerConnectionHandler.StopListen is not implemented" + "\r\n");
            throw new InvalidOperationException
                ("ServerConnectionHandler.StopListen() is not implemented");
		}

		private void ListenThreadProgram()
		{
			// IPAddress.Any binds every local interface; fixedIP plays no part in the bind and
			// only goes to the base class and to each ChannelTcp.
			IPAddress ip = IPAddress.Any;
			listener=new TcpListener(ip, port);
			listener.Start();
			try
			{
				// The loop ends once Dispose sets listener to null, but only after the current
				// accept or wait has returned.
				while (listener!=null)
				{
					// Wait until a connection request is made
					Socket receivedSocket = listener.AcceptSocket();
					// Connection request received, notify
					PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(
                        DateTime.Now.ToString("HH:mm:ss ")
                            + receivedSocket.RemoteEndPoint
                            + ":" + port + " connected.\r\n");
					// Reset signals for connection on this channel
					connected.Reset();
					disconnected.Reset();
					// Create the channel to connect to our peer
					IFormatter formatter=new BinaryFormatter();
					// This local shadows the channel field, which is assigned only in
					// AcceptEventHandler.
					ChannelTcp channel = 
						new ChannelTcp(this,receivedSocket,formatter,fixedIP);
					// The handler is attached before the wait because Channel_DisconnectEvent is
					// the only code here that sets disconnected, and so the only way this thread
					// is freed for the next accept.
					channel.DisconnectEvent+=new EventHandler(Channel_DisconnectEvent);
					if (channel!=null)
					{
						// wait until the channel is disconnected to go further
						disconnected.WaitOne();
					}
				}
			}
			catch (Exception)
			{
				// Any exception, including the one AcceptSocket throws after listener.Stop, ends
				// the thread with only this debug line.
				PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(DateTime.Now.ToString("HH:mm:ss ")+"ServerConnectionHandler - listener is closed\r\n");
			}
		}

		private void AcceptEventHandler(object sender, ChannelAdminAcceptEventArgs e)
		{
			// The field holds the single active connection, which CloseChannel and Dispose close.
			channel=e.Channel;
			RemotingAdmin.TheAdmin.AddChannel(channel);
			connected.Set();
			// Notify Connect
			if (ConnectEvent != null)
				ConnectEvent(this, EventArgs.Empty);
		}

		private void Channel_DisconnectEvent(object sender, EventArgs e)
		{
			// The finally block runs even if a subscriber throws; without disconnected.Set the
			// listener thread would stay blocked and accept nothing more.
			try
			{
				if (DisconnectEvent != null)
				{
					// Handlers run one by one from the invocation list, so if one throws, the
					// later ones are skipped.
					Delegate[] invokes = DisconnectEvent.GetInvocationList();
					if (invokes != null)
					{
						foreach (EventHandler invoke in invokes)
						{
							invoke(this, EventArgs.Empty);
						}
					}
				}
			}
			finally
			{
				if (channel != null)
				{
					channel.DisconnectEvent -= Channel_DisconnectEvent;
					channel = null;
				}
				// Release the listener thread for the next connection
				disconnected.Set();
			}
		}

		public void CloseChannel()
		{
			// The field is cleared right away, so a second call does nothing.
			if (channel != null)
			{
				channel.Close();
				channel = null;
			}
		}

		#region IDisposable Membres

		/// <summary>
		/// Suppressing finalization first means the finalizer's Dispose(false) will not repeat this
		/// cleanup.
		/// </summary>
		public virtual void Dispose()
		{
			// inhibit the destructor execution since we'll have done the work
			GC.SuppressFinalize(this);
			// release all ressources held by this object
			Dispose(true);
		}

		/// <summary>
		/// The same cleanup runs from Dispose and from the finalizer; the lock serialises
		/// concurrent callers, and the null checks make repeat calls harmless.
		/// </summary>
		public void Dispose(bool disposing)
		{
			// request exclusive access on this object
			lock (this)
			{
				if (listener != null)
				{
					listener.Stop();
					listener = null;
				}
				if (channel != null)
				{
					channel.Close();
					channel = null;
				}
			}
		}

		// define destructor to ensure ressources disposition
		~ServerConnectionHandler()
		{
			Dispose(false);
		}
		#endregion
	}
}
