using System;


namespace PRIROLOR.BasicEnv.Communication
{
	/// <summary>
	/// Creates a device based USB socket object, refer to the GENERAL comments for more information.
	/// </summary>
	public sealed class UsbSocket : IDisposable
	{
		#region Private Variables
		/// <summary>
		/// UNMANAGED SOCKET handle.
		/// </summary>
		/// <remarks>
		/// Should initialise to INVALID SOCKET (0)
		/// </remarks>
		private IntPtr socket;

		/// <summary>
		/// Indicates whether object should be active or in a disposed state.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Unique number to give a specific instance of a socket a unique name.
		/// </summary>
		private int id;

		/// <summary>
		/// Static id counter that allows unique Ids to be assigned to each USB socket instance.
		/// </summary>
		private static int uniqueId = 1;
		#endregion

		/// <summary>
		/// Create a blank, disconnected, unbound socket.
		/// </summary>
		public UsbSocket()
		{
			// Each instance starts the socket layer here and stops it again in Dispose, so every
			// live socket keeps the layer running until it is closed.
			UnmanagedSockets.WSAStartup();		// ensure onboard socket layer has started
			socket = UnmanagedSockets.Socket();
			disposed = false;
			// The id is used only by ToString; the first socket built in the process is "Socket
			// #1".
			id = UsbSocket.uniqueId++;
		}

		/// <summary>
		/// Close the current socket.
		/// </summary>
		public void Close()
		{
			// Close and Dispose are the same operation, so calling both releases the handle only
			// once.
			Dispose();
		}

		/// <summary>
		/// Requests a connection to a socket that is listening for incoming connection requests.
		/// </summary>
		/// <param name="usbAddress">Where to connect to.</param>
		/// <param name="port">Port on remote device to connect to.</param>
		public void Connect(UsbAddress usbAddress, int port)
		{
			UnmanagedSockets.Connect(socket, usbAddress, port);
		}

		/// <summary>
		/// Transmits data from the array of bytes in buffer to a connected socket using the offset and size specified.
		/// </summary>
		/// <param name="buffer">Buffer containing data to be sent.</param> 
		/// <param name="offset">Zero-based position in buffer at which to begin sending data.</param>
		/// <param name="size">Number of bytes to send.</param>
		/// <returns>If no error occurs, Send returns the number of bytes actually sent.</returns>
		public int Send(byte[] buffer, int offset, int size)
		{
			return UnmanagedSockets.Send(socket, buffer, offset, size);
		}

		/// <summary>
		/// Receives data from a bound or connected socket into an array of bytes.
		/// </summary>
		/// <param name="buffer">Buffer to store received data.</param> 
		/// <param name="offset">Zero-based position in buffer at which to begin storing the incoming data.</param>
		/// <param name="size">Number of bytes to receive.</param> 
		/// <returns>If no error occurs, Receive returns the number of bytes received. If the connection has been closed, it returns 0.</returns>
		public int Receive(byte[] buffer, int offset, int size)
		{
			return UnmanagedSockets.Receive(socket, buffer, offset, size);
		}

		/// <summary>
		/// Assigns a local IP address and port number to a UsbSocket object.
		/// </summary>
		/// <param name="port">A 16-bit number in host byte order that is the port number to associate with the socket.</param>
		public void Bind(int port)
		{
			UnmanagedSockets.Bind(socket, port);
		}

		/// <summary>
		/// Enables an unconnected socket to listen for incoming connection attempts.
		/// </summary>
		/// <param name="backlog">Maximum length of the queue of pending connections. If set to InAddr.None, the underlying service provider responsible for the socket will set the backlog to a maximum reasonable value.</param>
		public void Listen(int backlog)
		{
			UnmanagedSockets.Listen(socket, backlog);
		}

		/// <summary>
		/// Creates a new UsbSocket for a newly created connection.
		/// </summary>
		/// <returns>A UsbSocket for a newly created connection.</returns>
		public UsbSocket Accept()
		{
			// The returned socket owns the accepted handle and must be closed on its own; closing
			// the listening socket does not close it.
			return new UsbSocket(UnmanagedSockets.Accept(socket));
		}

		/// <summary>
		/// Address of local socket.
		/// </summary>
		public UsbAddress LocalAddress
		{
			get { return UnmanagedSockets.GetLocalAddress(socket); }
		}

		/// <summary>
		/// Port of local socket.
		/// </summary>
		public int LocalPort
		{
			get { return UnmanagedSockets.GetLocalPort(socket); }
		}
		/// <summary>
		/// Address of remote socket.
		/// </summary>
		public UsbAddress RemoteAddress
		{
			get { return UnmanagedSockets.GetRemoteAddress(socket); }
		}

		/// <summary>
		/// Port of remote socket
		/// </summary>
		public int RemotePort
		{
			get { return UnmanagedSockets.GetRemotePort(socket); }
		}

		/// <summary>
		/// Lets users know what object this is.
		/// </summary>
		/// <returns>A string describing this type of socket.</returns>
		public override string ToString()
		{
			return "Socket #" + id;
		}

		#region IDisposable Implementation
		public void Dispose()
		{
			// Once the socket is disposed explicitly, the finalizer is skipped.
			GC.SuppressFinalize(this);
			Dispose(true);
		}
		~UsbSocket()
		{
			// The finalizer releases the handle and the socket layer if Close or Dispose was never
			// called.
			Dispose(false);
		}
		private void Dispose(bool disposing)
		{
			// The lock and the disposed flag turn every call after the first into a no-op, even
			// across threads.
			lock (this)
			{
				if (!disposed)
				{
					disposed = true;
					// A zero handle means there is nothing to close, and the socket layer is then
					// not stopped here.
					if (socket != IntPtr.Zero)
					{
						UnmanagedSockets.CloseSocket(socket);
						UnmanagedSockets.WSACleanup();		// ensure onboard socket layer has stopped
						// After disposal, every other member passes IntPtr.Zero to the socket
						// layer.
						socket = IntPtr.Zero;
					}
				}
			}
		}
		#endregion
		#region Internal Constructors
		/// <summary>
		/// Internal construction for use by Accept() function.
		/// </summary>
		/// <param name="socket">Pointer pointing to underlying onboard socket.</param>
		private UsbSocket(IntPtr socket)
		{
			// An accepted socket also starts the layer, because its own Dispose stops it.
			UnmanagedSockets.WSAStartup();
			this.socket = socket;
			disposed = false;
			id = UsbSocket.uniqueId++;
		}
		#endregion
	}
}
