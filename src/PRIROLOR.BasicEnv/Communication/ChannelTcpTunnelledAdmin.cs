/*
 * Listens on one TCP port and turns each accepted socket into a ChannelTcpTunnelled with a new
 * BinaryFormatter. StartListen spawns the listen thread, which creates and starts the TcpListener
 * and blocks in AcceptSocket; StopListen stops that listener, making the pending accept throw and
 * ending the loop. New channels are not returned here: each starts its own reader thread and
 * reports itself through OnAccept, raising AcceptEvent, only once its first frame supplies the
 * peer's name.
 */
using System;
using System.Net;
using System.Net.Sockets;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Tools;


namespace PRIROLOR.BasicEnv.Communication
{
	/// <summary>
	/// Administrator object to TCP communication channels.
	/// </summary>
	public class ChannelTcpTunnelledAdmin
	{
        /// <summary>
		/// Delegate for the channel accepted event.
		/// </summary>
		public delegate void AcceptDelegate(object sender, ChannelAdminAcceptEventArgs e);

		/// <summary>
		/// Event raised if channel is accepted
		/// </summary>
		public event AcceptDelegate AcceptEvent;

		/// <summary>
		/// Event raised if net listener is started
		/// </summary>
		public event EventHandler StartListenEvent;

		/// <summary>
		/// Event raised if new listener is stopped
		/// </summary>
		public event EventHandler StopListenEvent;

		/// <summary>
		/// Instantiates an instance of this class
		/// </summary>
		/// <param name="port">The port to listen to for new incoming remoting calls</param>
        /// <param name="fixedIP">Passed on to the accepted channels</param>
        public ChannelTcpTunnelledAdmin(int port, bool fixedIP)
        {
			this.fixedIP = fixedIP;
			ListenPort = port;
		}

		/// <summary>
		/// Starts listening on the port concerned by our channel
		/// In case of error, a exception is thrown.
		/// </summary>
        public virtual void StartListen()
		{
			// listenThread doubles as the started flag, so a second StartListen throws until
			// StopListen clears it; StartListenEvent fires once the thread starts, possibly before
			// the listener is bound.
			if(listenThread != null)
			{
				throw new InvalidOperationException("Listening for TCP/IP connects can only be started once");
			}
			listenThread = new Thread(new System.Threading.ThreadStart(ListenThreadProcedure));
			listenThread.Name = "CTcpTA.ListenThreadProcedure, port " + this.ListenPort;
			listenThread.Start();
            OnStartListen();
		}

		/// <summary>
		/// Stop listening to the port.
		/// </summary>
		public virtual void StopListen()
		{
			if (listenThread == null) return;

			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
			// Clearing listenThread makes Listening false and allows StartListen again.
			listenThread = null;
			OnStopListen();
		}

		/// <summary>
		/// Gets whether or not the channel is listening
		/// </summary>
		public virtual bool Listening
		{
			get
			{
				return (listenThread != null);
			}
		}

        /// <summary>
		/// Gets the port the tunnem is listening on
		/// </summary>
		public virtual int ListenPort
		{
			get;
			private set;
		}



		/// <summary>
		/// When a new incoming connection has been accepted 
		/// </summary>
		protected internal virtual void OnAccept(ChannelTcpTunnelled channel)
		{
			// Called from a channel's reader thread, so AcceptEvent handlers run on that channel's
			// thread, not the listen thread.
			if(AcceptEvent!=null)
			{
				AcceptEvent(this, new ChannelAdminAcceptEventArgs(channel));
			}
		}

		/// <summary>
		/// Raised when listening for remoting calls from clients starts
		/// </summary>
		protected virtual void OnStartListen()
		{
			if(StartListenEvent!=null)
			{
				StartListenEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised when listening for remoting calls from clients stops
		/// </summary>
		protected virtual void OnStopListen()
		{
			if(StopListenEvent!=null)
			{
                StopListenEvent(this, EventArgs.Empty);
            }
		}

        // Listener thread procedure, accepts incoming connections
		private void ListenThreadProcedure()
		{
            listener = new TcpListener (IPAddress.Any, this.ListenPort);
            listener.Start();
            try
            {
                while (true)
                {
                    // Each new channel is kept alive by its running reader thread; nothing here
                    // keeps a reference to it.
                    Socket soc = listener.AcceptSocket();
                    IFormatter formatter = new BinaryFormatter();
                    new ChannelTcpTunnelled(this, soc, formatter, fixedIP);
                };
            }
            catch (Exception e)
            {
                // Any failure, including the one StopListen causes, is traced and ends the thread;
                // the loop does not restart.
                Debug.Trace("SocketException " + e.ToString());
            }
		}

        #region Private vars
        private Thread listenThread;
        private TcpListener listener;
		private bool fixedIP;
		#endregion


	}
}
