/*
 * Opens or accepts one communication channel to a remote client and reports connect and disconnect
 * through its own events. The client-side constructors choose a USB, tunnelled TCP or plain TCP
 * channel, attach a connect handler and start connecting. The single-port constructor instead
 * listens for USB connections and receives its channel when one is accepted. On connect the
 * channel is registered with RemotingAdmin.TheAdmin and gets a disconnect handler, and the
 * Connected flag follows these notifications. Dispose detaches the handlers, closes the channel
 * and stops any listening admin it holds.
 */
using System;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Communication;
using PRIROLOR.BasicEnv.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Class controlling connections between client and an application
	/// If the client is connecting allocates channel and connects, otherwise
	/// listens to the client connection. The class works with both, TPC and USB
	/// connections.
	/// </summary>
  public class Connection : IDisposable
	{
    /// <summary>
    /// Delegate to track connection changes
    /// </summary>
		public event EventHandler ConnectEvent;

    /// <summary>
    /// Delegate to track disconnection changes
    /// </summary>
    public event EventHandler DisconnectEvent;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="remotePortNumber">Port number on a remote PC</param>
    /// <param name="tunnelPort">Tunnel port, only for TCP algorithm</param>
    /// <param name="channelName">Service side channel name</param>
    /// <param name="remoteIPAddress">Remote IP</param>
    /// <param name="isUsb">True if USB algorithm is supposed to be used, false if TCP</param>
    /// <param name="fixedIP">True if remote IP is fixed, applicable only to TCP</param>
    [CLSCompliant(false)]
    public Connection(int remotePortNumber, ushort tunnelPort, String channelName, String remoteIPAddress, bool isUsb, bool fixedIP)
    {
      IFormatter formatter = new BinaryFormatter();
      // USB takes precedence over the tunnel port. A tunnelPort of 0 with isUsb false gives a
      // plain TCP channel.
      if (isUsb == true)
      {
        channelAdminUsb = new ChannelUsbAdmin(remotePortNumber);
        channel = new ChannelUsb(channelAdminUsb, channelName, remotePortNumber, formatter);
      }
      else if (tunnelPort > 0)
      {
        channelAdminTcp = new ChannelTcpTunnelledAdmin(remotePortNumber, fixedIP);
        channel = new ChannelTcpTunnelled(channelAdminTcp, channelName, remotePortNumber, tunnelPort, formatter, fixedIP);
      }
      else
      {
        // The plain TCP admin is held only in this local, so Dispose has no reference to it and
        // stops listening only on the tunnelled or USB admin.
        ChannelTcpAdmin channelAdmin = new ChannelTcpAdmin(remotePortNumber, fixedIP);
        channel = new ChannelTcp(channelAdmin, channelName, remotePortNumber, formatter, fixedIP);
      }
      // The handler is attached before Connect, so a connect notification raised during Connect
      // already reaches Channel_ConnectEvent.
      channel.ConnectEvent += new EventHandler(Channel_ConnectEvent);
      channel.Connect(remoteIPAddress);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="remotePortNumber">Port number on a remote PC</param>
    /// <param name="channelName">Service side channel name</param>
    /// <param name="remoteIPAddress">Remote IP</param>
    /// <param name="isUsb">True if USB algorithm is supposed to be used, false if TCP</param>
    /// <param name="fixedIP">True if remote IP is fixed, applicable only to TCP</param>
    public Connection(int remotePortNumber, String channelName, String remoteIPAddress, bool isUsb, bool fixedIP)
    {
      IFormatter formatter = new BinaryFormatter();
      if (isUsb == true)
      {
        channelAdminUsb = new ChannelUsbAdmin(remotePortNumber);
        channel = new ChannelUsb(channelAdminUsb, channelName, remotePortNumber, formatter);
      }
      else
      {
				// Only the port values 8012345 and 8045 select a tunnelled channel, and they are
				// replaced by 12345 and 45321 before any channel object is built. Every other
				// value is used as given for plain TCP.
				if(remotePortNumber == 8012345)
				{
					remotePortNumber = 12345;
					channelAdminTcp = new ChannelTcpTunnelledAdmin(remotePortNumber, fixedIP);
					channel = new ChannelTcpTunnelled(channelAdminTcp, channelName, remotePortNumber, formatter, fixedIP);
				}
				else if(remotePortNumber == 8045)
				{
					remotePortNumber = 45321;
					channelAdminTcp = new ChannelTcpTunnelledAdmin(remotePortNumber, fixedIP);
					channel = new ChannelTcpTunnelled(channelAdminTcp, channelName, remotePortNumber, formatter, fixedIP);
				}
				else
				{
					ChannelTcpAdmin channelAdmin = new ChannelTcpAdmin(remotePortNumber, fixedIP);
					channel = new ChannelTcp(channelAdmin, channelName, remotePortNumber, formatter, fixedIP);
				}
      }
      channel.ConnectEvent += new EventHandler(Channel_ConnectEvent);
      channel.Connect(remoteIPAddress);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="localPortNumber">Listening port number</param>
    public Connection(int localPortNumber)
    {
      // No channel exists in this mode until AcceptEventHandler stores the one a client opened.
      channelAdminUsb = new ChannelUsbAdmin(localPortNumber);
      channelAdminUsb.AcceptEvent += new ChannelUsbAdmin.AcceptDelegate(AcceptEventHandler);
      channelAdminUsb.StartListen();
    }

    /// <summary>
    /// Read/Only property to check if connected to a remote
    /// </summary>
    public bool Connected
    {
      get 
      { 
        // False until a connect or accept notification arrives, and false again after a disconnect
        // notification.
        return connected; 
      }
    }

    /// <summary>
    /// Dispose method. Disconnects a channel if connected. Stops listening both TCP and USB channels
    /// </summary>
    public virtual void Dispose()
    {
      // The finalizer path releases nothing, so suppressing it loses no cleanup; Dispose(true)
      // does all of it.
      GC.SuppressFinalize(this);
      Dispose(true);
    }

    /// <summary>
    /// Dispose method.
    /// </summary>
    /// <param name="disposing">True if disposing is active, false otherwise/</param>
    protected void Dispose(bool disposing)
    {
      lock (this)
      {
        // The disposed flag makes repeated calls do nothing. A call from the finalizer, with
        // disposing false, also releases nothing.
        if ((disposing == true) && (disposed == false))
        {
          if (channel != null)
          {
            // Removing a new delegate instance works because delegates compare equal by target and
            // method, so this detaches the handler added earlier.
            channel.ConnectEvent -= new EventHandler(Channel_ConnectEvent);
            channel.DisconnectEvent -= new EventHandler(Channel_DisconnectEvent);
            channel.Close();
            channel = null;
          }
          if (channelAdminTcp != null)
          {
            if (channelAdminTcp.Listening == true)
              channelAdminTcp.StopListen();
          }
          if (channelAdminUsb != null)
          {
            channelAdminUsb.AcceptEvent -= new ChannelUsbAdmin.AcceptDelegate(AcceptEventHandler);
            if (channelAdminUsb.Listening == true)
              channelAdminUsb.StopListen();
          }
          disposed = true;
        }
      }
    }

    /// <summary>
    /// Destructor
    /// </summary>
	  ~Connection()
    {
      Dispose(false);
    }

    /// <summary>
    /// Delegate, called when USB channel accepts a remote connection
    /// </summary>
    /// <param name="sender">Not used</param>
    /// <param name="e">Provides Channel object reference</param>
    private void AcceptEventHandler(object sender, ChannelAdminAcceptEventArgs e)
    {
      connected = true;
      // The accepted channel is stored, registered and hooked the same way as a channel that
      // connected on its own.
      channel = e.Channel;
      RemotingAdmin.TheAdmin.AddChannel(channel);
      channel.DisconnectEvent += new EventHandler(Channel_DisconnectEvent);
      if (ConnectEvent != null)
        ConnectEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Delegate, called when channel disconnects
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    void Channel_DisconnectEvent(object sender, EventArgs e)
    {
      connected = false;
      if (DisconnectEvent != null)
        DisconnectEvent(this, EventArgs.Empty);
    }

    /// <summary>
    /// Delegate, called when channel connects
    /// </summary>
    /// <param name="o">Not used</param>
    /// <param name="args">Not used</param>
    void Channel_ConnectEvent(object o, EventArgs args)
    {
      connected = true;
      // Uses the channel set by the constructor. Registration happens before the disconnect
      // handler is attached and before listeners are told.
      RemotingAdmin.TheAdmin.AddChannel(channel);
      channel.DisconnectEvent += new EventHandler(Channel_DisconnectEvent);
      if (ConnectEvent != null)
        ConnectEvent(this, EventArgs.Empty);
    }

		private bool disposed;
		private ChannelTcpTunnelledAdmin channelAdminTcp;
		private ChannelUsbAdmin channelAdminUsb;
		/// <summary>
		/// Null in listening mode until a client is accepted, and null again after Dispose.
		/// </summary>
		private IChannel channel;
		private bool connected;
  }
}
