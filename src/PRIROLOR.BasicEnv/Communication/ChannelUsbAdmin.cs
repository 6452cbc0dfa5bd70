/*
 * Listens on one USB port and turns every incoming connection into a ChannelUsb. StartListen
 * starts a thread that waits 15 seconds, creates and binds a UsbSocket, then accepts connections
 * in a loop, giving each one its own BinaryFormatter. The new channel reads its name from the
 * first frame and calls OnAccept back, which raises AcceptEvent on that channel's reader thread.
 * StopListen and the listen thread share a lock and the stopRequested flag, so a stop either keeps
 * the socket from being created or closes it to end the blocked accept. The port given to the
 * constructor must match the remote port of every ChannelUsb built against this administrator.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Sockets;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.DebugTraces;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
namespace PRIROLOR.BasicEnv.Communication
{
	/// <summary>
	/// Summary description for ChannelAdminUsb.
	/// </summary>
	public class ChannelUsbAdmin
	{
		/// <summary>
		/// Signature of AcceptEvent handlers; the arguments carry the channel that has just been
		/// accepted.
		/// </summary>
		public delegate void AcceptDelegate(object sender, ChannelAdminAcceptEventArgs e);

		#region ' Member fields '
		// {see cref="AcceptEvent"/>
		private AcceptDelegate acceptEvent;
		// {see cref="StartListenEvent"/>
		private EventHandler startListenEvent;
		// {see cref="StopListenEvent"/>
		private EventHandler stopListenEvent;

		// Socket used by the USB server
		private UsbSocket listener;
		// thread to call the accept
		private Thread listenThread;

		// Listen port for USB
		private int listenPort;
		// set when listening is stopped so a pending listen thread does not create its socket
		private bool stopRequested;
        #endregion
        /// <summary>
        /// Writes text to the platform debug output, here used only for the listen thread's trace
        /// messages.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void OutputDebugString(string s);
		#region ' Properties '
		/// <summary>
		/// Indicates whether this administrator is listening for USB connections
		/// </summary>
		public virtual bool Listening
		{
			// True from StartListen until StopListen, including during the startup delay and after
			// the listen thread has ended on an error.
			get{ return listenThread != null;}
		}
		/// <summary>
		/// Port number that administering socket is listening on ({see cref="ChannelUsbAdmin.StartListen()"/>)
		/// </summary>
		public virtual int ListenPort
		{
			get{ return listenPort;}
		}
		#endregion
		#region ' Events '
		/// <summary>
		/// Accept a channel
		/// </summary>
		public event AcceptDelegate AcceptEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				acceptEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				acceptEvent -= value;
			}
		}
		/// <summary>
		/// Administrator is listening for USB connections
		/// </summary>
		public event EventHandler StartListenEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				startListenEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				startListenEvent -= value;
			}
		}
		/// <summary>
		/// Administrator has stopped listening for USB connections
		/// </summary>
		public event EventHandler StopListenEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				stopListenEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				stopListenEvent -= value;
			}
		}
		#endregion
		#region ' Methods '
		/// <summary>
		/// Listen for incoming USB connections
		/// </summary>
		public virtual void StartListen()
		{
			// Only one listen thread may exist at a time; after StopListen, StartListen can be
			// called again.
			if (listenThread != null)
				throw new InvalidOperationException("Listening for USB connects can only be started once");

			// Cleared so that a flag set by an earlier StopListen does not stop the new thread
			// before it begins.
			stopRequested = false;
			listenThread = new Thread(new ThreadStart(this.ListenThreadProcedure));
            listenThread.Name = "CERemotingExtensions.ChannelAdminUsb.ListenThreadProcedure port: " + listenPort.ToString();
			listenThread.Start();
			// signal that binding took place at this time
			OnStartListen();
		}
		/// <summary>
		/// Stop listening for incoming USB connections
		/// </summary>
		public virtual void StopListen()
		{
			if (listenThread == null)
				return;
			// Need to close the listening socket in order to cancel the blocked thread waiting for 
			// accept to be completed
			lock(this)
			{
				// Set under the same lock the listen thread takes before creating its socket, so a
				// stop during the startup delay means no socket is ever created.
				stopRequested = true;
				if (listener != null)
				{
					// Closing the listener ends the Accept call that the listen thread is blocked
					// in.
					listener.Close();
					listener = null;
				}
			}
			// Wait for up to 2 seconds for the thread to stop
			listenThread.Join(2000);
			listenThread =null;
			//
			OnStopListen();
		}
		/// <summary>
		/// Initialize a new USB administrator instance
		/// </summary>
		/// <param name="port">USB port to administer</param>
		public ChannelUsbAdmin(int port)
		{
			// Used for Bind, for Listen's trace messages, and by the ChannelUsb constructor to
			// check that it matches the channel's port.
			listenPort = port;
		}
		#endregion ' Methods '

		#region '  Helper methods '

		/// <summary>
		/// Thread procedure called when the listen thread is started {see cref="ChannelUsbAdmin.StartListen()"/>
		/// </summary>
		private void ListenThreadProcedure()
		{
			try
			{
				try
				{
                    // Waits 15 seconds before any socket exists; a StopListen during this wait
                    // only sets stopRequested.
                    System.Threading.Thread.Sleep(15000);
                    OutputDebugString("ListenThreadProc: Creating USB socket for " + listenPort.ToString() + "\r\n");
					// Checking the flag and creating the socket under one lock keeps a concurrent
					// StopListen from missing the new socket.
					lock(this)
					{
						if (stopRequested)
							return;
						listener = new UsbSocket();
					}
				}
                catch (Exception ex)
                {
                    // A failure to create the socket ends the thread after a trace, and nothing
                    // further happens.
                    OutputDebugString("ListenThreadProc: Exception when creating USB socket for " + listenPort.ToString() + ": " + ex.Message + "\r\n");
                    return;
                }
				// setup listening USB port
				listener.Bind(listenPort);

                // Backlog of 100 pending connections; the accept loop below ends only when an
                // exception leaves it.
                listener.Listen(100);
				// allow only 100 connections (for each connect we spawn a new thread so this is logically a limit)
				//
				while(true)
				{
					// wait for a connection
					UsbSocket acceptedSocket = listener.Accept();

					// creation formatter for accepted connection here as each socket connection has it's own formatter
					// only one type of formatter may be specified for a particular channel
					IFormatter formatter = new BinaryFormatter();

					// accepted socket connection so send back to the server
					new ChannelUsb(this, acceptedSocket, formatter);
                }
                
			}
			catch(Exception)
			{
                // If the listen socket is null we're most likely stopping listening so don't dispose (will crash)
                try
				{
					// The listener may already have been closed and set to null by StopListen, in
					// which case it is not disposed here.
					if (listener != null)
						listener.Dispose();
				}
				catch(Exception)
				{}
			}
		}
		/// <summary>
		/// Notify an accept event
		/// </summary>
		/// <param name="channel"></param>
		internal protected virtual void OnAccept(ChannelUsb channel)
		{
			// Called from the ChannelUsb reader thread once the channel name has arrived, so
			// handlers run on that thread.
			if (acceptEvent !=null)
				acceptEvent(this, new ChannelAdminAcceptEventArgs(channel));
		} 

		protected virtual void OnStartListen()
		{
			// Raised from StartListen right after the thread starts, before the socket is bound.
			if (startListenEvent !=null)
				startListenEvent(this,EventArgs.Empty);
		}

		protected virtual void OnStopListen()
		{
			// Raised from StopListen after the join, even if the listen thread is still running.
			if (stopListenEvent !=null)
				stopListenEvent(this,EventArgs.Empty);
		}
		#endregion ' Helper methods '
		
	}
}
