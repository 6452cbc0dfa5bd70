/*
 * Wraps the socket-style exports of UsbSockets.dll so managed code can open stream sockets
 * addressed by UsbAddress, list USB hosts and register attach and detach callbacks. Most public
 * methods pin a managed buffer with fixed, pass its address to the native export, and turn a
 * failing return into an exception. Socket calls throw SocketException built from WSAGetLastError,
 * while the host list and callback registration report the returned code in an IOException or
 * InvalidOperationException. Connect, Bind and the address and port getters share one 16-byte
 * sockaddr layout: family at offset 0, port at 2, address at 4. Handles from Socket go to Connect,
 * or to Bind, Listen and Accept, then to Send, Receive and CloseSocket.
 */
using System;

using System.Runtime.InteropServices;

using System.Net.Sockets;

using System.IO;

 

namespace PRIROLOR.BasicEnv.Communication

{

	/// <summary>
	/// Holds no instance state; every member is static, and socket handles are raw IntPtr values
	/// that are released through CloseSocket.
	/// </summary>
	sealed class UnmanagedSockets

	{

		#region Declarations

		/// <summary>
		/// Every import below binds to this one DLL, including the WSA functions and the host and
		/// callback entries.
		/// </summary>
		private const string dllname = "UsbSockets.dll";

		private static int SOCK_STREAM = 1;

		private static int AF_INET = 2;

		private static int SOCKET_ERROR = -1;

		private static IntPtr INVALID_SOCKET = new IntPtr(-1);



		//winsock version info

		private static byte majorVersionRequested = 0;

		/// <summary>
		/// Combined into the version word in WSAStartup; see the worked value there.
		/// </summary>
		private static byte minorVersionRequested = 1;

		#endregion



		[DllImport (dllname, EntryPoint = "WSAStartup", CharSet = CharSet.Auto)]

		private static extern int WSAStartupExternal(ushort wVersionRequested, IntPtr lpWSAData);

		[DllImport (dllname, EntryPoint = "WSACleanup", CharSet = CharSet.Auto)]

		private static extern int WSACleanupExternal();

		[DllImport (dllname, EntryPoint = "socket", CharSet = CharSet.Auto)]

		private static extern IntPtr SocketExternal(int af, int type, int protocol);

		[DllImport (dllname, EntryPoint = "connect", CharSet = CharSet.Auto)]

		private static extern int ConnectExternal(IntPtr s, IntPtr name, int namelen);

		[DllImport (dllname, EntryPoint = "listen", CharSet = CharSet.Auto)]

		private static extern int ListenExternal(IntPtr s, int backlog);

		[DllImport (dllname, EntryPoint = "accept", CharSet = CharSet.Auto)]

		private static extern IntPtr AcceptExternal(IntPtr s, IntPtr addr, ref int addrlen);

		[DllImport (dllname, EntryPoint = "bind", CharSet = CharSet.Auto)]

		private static extern int BindExternal(IntPtr s, IntPtr name, int namelen);

		[DllImport (dllname, EntryPoint = "send", CharSet = CharSet.Auto)]

		private static extern int SendExternal(IntPtr s, IntPtr buf, int len, int flags);

		[DllImport (dllname, EntryPoint = "recv", CharSet = CharSet.Auto)]

		private static extern int RecvExternal(IntPtr s, IntPtr buf, int len, int flags);

		[DllImport (dllname, EntryPoint = "closesocket", CharSet = CharSet.Auto)]

		private static extern int CloseSocketExternal(IntPtr s);

		[DllImport (dllname, EntryPoint = "getpeername", CharSet = CharSet.Auto)]

		private static extern int GetPeerNameExternal(IntPtr s, IntPtr name, ref int namelen);

		[DllImport (dllname, EntryPoint = "getsockname", CharSet = CharSet.Auto)]

		private static extern int GetSockNameExternal(IntPtr s, IntPtr name, ref int namelen);

		[DllImport (dllname, EntryPoint = "GetHostList", CharSet = CharSet.Auto)]

		private static extern int GetUsbHostListExternal(int length, IntPtr buffer, out int nHosts, out int nHostsTotal);

		[DllImport (dllname, EntryPoint = "RegisterAttachCallback", CharSet = CharSet.Auto)]

		private static extern int RegisterAttachCallbackExternal(AttachCallbackDelegate lpAttachCallback);

		[DllImport (dllname, EntryPoint = "RegisterDetachCallback", CharSet = CharSet.Auto)]

		private static extern int RegisterDetachCallbackExternal(DetachCallbackDelegate lpDetachCallback);

		/// <summary>
		/// Same native entry as the delegate overload above, so a raw function pointer can be
		/// registered instead of a marshaled delegate.
		/// </summary>
		[DllImport (dllname, EntryPoint = "RegisterAttachCallback", CharSet = CharSet.Auto)]

		private static extern int RegisterAttachCallbackExternal(IntPtr p);

		[DllImport (dllname, EntryPoint = "RegisterDetachCallback", CharSet = CharSet.Auto)]

		private static extern int RegisterDetachCallbackExternal(IntPtr p);

		/// <summary>
		/// Read straight after a failed call so the code belongs to that call.
		/// </summary>
		[DllImport (dllname, EntryPoint = "WSAGetLastError")]

		private static extern int WSAGetLastError();



		public static void WSAStartup()

		{

			// Pinned only so the native side has somewhere to write; the contents are never read
			// back.
			byte[] wsaData = new byte[400];

			// Worked value: (1 << 8) | 0 = 0x0100, so the high byte holds the minor number and the
			// low byte the major.
			ushort wVersion = (ushort) ((minorVersionRequested << 8) | majorVersionRequested);

			unsafe

			{

				fixed(byte* buffer = &wsaData[0])

				{

					IntPtr wsaDataPtr = new IntPtr(buffer);

					int ret = WSAStartupExternal(wVersion, wsaDataPtr);

					if(ret != 0)

						throw new SocketException(WSAGetLastError());

				}

			}

		}



		public static void WSACleanup()

		{

			int ret = WSACleanupExternal();

			if(ret != 0)

				throw new SocketException(WSAGetLastError());

		}



		public static IntPtr Socket()

		{

			IntPtr socket = SocketExternal(AF_INET, SOCK_STREAM, 0);

			// Failure is signalled by a handle equal to -1, not by an error return.
			if(socket == INVALID_SOCKET)

				throw new SocketException(WSAGetLastError());

			return socket;

		}



		public static void Connect(IntPtr socket, UsbAddress usbAddress, int port)

		{

			// Checked before any buffer work; port 0 and anything above 65535 are rejected.
			if(port<1 || port>65535)

				throw new ArgumentOutOfRangeException("Port number must be in the range 1 to 65535, was " + port);



			// Sixteen bytes, and the same length is passed as namelen.
			byte[] sockaddr = new byte[16];

			int ret;

			unsafe

			{

				// The port is stored as a raw ushort with no byte swap; GetLocalPort and
				// GetRemotePort read offset 2 the same way, so the values match within this class.
				fixed(byte* buffer = &sockaddr[0])

				{

					*((ushort*) buffer) = (ushort) AF_INET;

					*((int*) (buffer+4)) = usbAddress.Address;

					*((ushort*) (buffer+2)) = (ushort)port;



					IntPtr name = new IntPtr(buffer);

					ret = ConnectExternal(socket, name, sockaddr.Length);

				}

			}

			// Checked after the fixed block ends, since only the return value is needed.
			if(ret == SOCKET_ERROR)

				throw new SocketException(WSAGetLastError());

		}



		public static void Bind(IntPtr socket, int port)

		{

			if(port<1 || port>65535)

				throw new ArgumentOutOfRangeException("Port number must be in the range 1 to 65535, was " + port);



			byte[] sockaddr = new byte[16];

			unsafe

			{

				// Same layout as Connect, but offset 4 is set to 0 rather than to a UsbAddress.
				fixed(byte* buffer = &sockaddr[0])

				{

					*((ushort*) buffer) = (ushort) AF_INET;

					*((ushort*) (buffer+2)) = (ushort)port;

					*((int*) (buffer+4)) = 0;

					IntPtr name = new IntPtr(buffer);

					int ret = BindExternal(socket, name, sockaddr.Length);

					if(ret == SOCKET_ERROR)

						throw new SocketException(WSAGetLastError());

				}

			}

		}



		public static void Listen(IntPtr socket, int backlog)

		{

			// Zero or a negative value is rejected here; any upper limit is left to the native
			// side.
			if(backlog < 1)

				throw new ArgumentOutOfRangeException("Backlog must be greater than 0, was " + backlog);



			int ret = ListenExternal(socket, backlog);

			if(ret != 0)

				throw new SocketException(WSAGetLastError());

		}



		public static IntPtr Accept(IntPtr socket)

		{

			// A null address with zero length means no peer address comes back; use
			// GetRemoteAddress on the accepted handle.
			IntPtr addr = IntPtr.Zero;



			int len = 0;

			IntPtr acceptSocket = AcceptExternal(socket, addr, ref len);

			if(acceptSocket == INVALID_SOCKET)

				throw new SocketException(WSAGetLastError());

			return acceptSocket;

		}



		public static void CloseSocket(IntPtr socket)

		{

			int ret = CloseSocketExternal(socket);

			if(ret != 0)

				throw new SocketException(WSAGetLastError());

		}



		public static int Send(IntPtr socket, byte[] buffer, int offset, int size)

		{

			// Example: a buffer of length 10 with offset 8 and size 3 gives 11 > 10 and throws. A
			// null buffer fails at Length with NullReferenceException, and an empty buffer pins to
			// a null pointer, so size must be 0.
			if(offset<0 || size<0 || offset+size>buffer.Length)

				throw new ArgumentOutOfRangeException("offset");

			int ret;

			unsafe

			{

				fixed(byte* buf = buffer)

				{

					// The native count is returned unchanged, so callers compare it with size
					// themselves.
					ret = SendExternal(socket, new IntPtr(buf+offset), size, 0);

				}

			}

			if(ret == SOCKET_ERROR)

				throw new SocketException(WSAGetLastError());

			return ret;

		}



		public static int Receive(IntPtr socket, byte[] buffer, int offset, int size)

		{

			// Same range rules as Send; the receive area is buffer[offset .. offset+size).
			if(offset<0 || size<0 || offset+size>buffer.Length)

				throw new ArgumentOutOfRangeException("offset");

			int ret;

			unsafe

			{

				fixed(byte* buf = buffer)

				{

					ret = RecvExternal(socket, new IntPtr(buf+offset), size, 0);

				}

			}

			if(ret == SOCKET_ERROR)

				throw new SocketException(WSAGetLastError());

			// Count of bytes written into buffer starting at offset.
			return ret;

		}



		public static UsbAddress[] GetUsbHostList()

		{

			int nHostsTotal = 0;

			// Marshal.SizeOf of an int is 4, so the buffer is 127 * 4 = 508 bytes.
			int maxHosts = 127;

			int bytesPerHost = Marshal.SizeOf(nHostsTotal);

			int bytesToRead = maxHosts * bytesPerHost;



			byte[] buffer = new byte[bytesToRead];



			unsafe

			{

				fixed(byte* buf = buffer)

				{

					IntPtr ptr = new IntPtr(buf);

					int nHosts;

					// The length argument is a host count, not a byte count.
					int err = GetUsbHostListExternal(maxHosts, ptr, out nHosts, out nHostsTotal);

					if(err != 0)

						throw new IOException("Could not retrieve the list of USB hosts. Error: 0x" + err.ToString("x8"));

					// If, say, 130 hosts exist but 127 were filled, this throws instead of
					// returning a partial list.
					if(nHostsTotal > nHosts)

						throw new IOException("Cannot handle more than " + maxHosts + " USB hosts");



					UsbAddress[] usbAddresses = new UsbAddress[nHosts];

					for(int i=0; i<nHosts; i++)

					{

						// Each slot is one 4-byte int, taken as an address.
						usbAddresses[i] = new UsbAddress(((int*)buf)[i]);

					}

					return usbAddresses;

				}

			}

		}



		public static UsbAddress GetLocalAddress(IntPtr socket)

		{

			byte[] buffer = new byte[16];

			unsafe

			{

				fixed(byte* buf = buffer)

				{

					IntPtr ptr = new IntPtr(buf);

					int bytesToRead = buffer.Length;

					// The length goes in and comes back by ref; the value after the call is not
					// used.
					int ret = GetSockNameExternal(socket, ptr, ref bytesToRead);

					if(ret != 0)

						throw new SocketException(WSAGetLastError());



					// Offset 4 is where Connect writes the address.
					UsbAddress usbAddress = new UsbAddress(*((int*) (buf+4)));

					return usbAddress;

				}

			}

		}



		public static ushort GetLocalPort(IntPtr socket)

		{

			byte[] buffer = new byte[16];

			unsafe

			{

				fixed(byte* buf = buffer)

				{

					IntPtr ptr = new IntPtr(buf);

					int bytesToRead = buffer.Length;

					int ret = GetSockNameExternal(socket, ptr, ref bytesToRead);

					if(ret != 0)

						throw new SocketException(WSAGetLastError());



					// Offset 2 is read raw, matching how Connect and Bind write the port.
					ushort port = *((ushort*) (buf+2));

					return port;

				}

			}

		}



		public static UsbAddress GetRemoteAddress(IntPtr socket)

		{

			byte[] buffer = new byte[16];

			unsafe

			{

				fixed(byte* buf = buffer)

				{

					IntPtr ptr = new IntPtr(buf);

					int bytesToRead = buffer.Length;

					int ret = GetPeerNameExternal(socket, ptr, ref bytesToRead);

					if(ret != 0)

						throw new SocketException(WSAGetLastError());



					// Same sockaddr read as GetLocalAddress, but for the peer side.
					UsbAddress usbAddress = new UsbAddress(*((int*) (buf+4)));

					return usbAddress;

				}

			}

		}



		public static ushort GetRemotePort(IntPtr socket)

		{

			byte[] buffer = new byte[16];

			unsafe

			{

				fixed(byte* buf = buffer)

				{

					IntPtr ptr = new IntPtr(buf);

					int bytesToRead = buffer.Length;

					int ret = GetPeerNameExternal(socket, ptr, ref bytesToRead);

					if(ret != 0)

						throw new SocketException(WSAGetLastError());



					ushort port = *((ushort*) (buf+2));

					return port;

				}

			}

		}



		public static void RegisterAttachCallback(AttachCallbackDelegate lpAttachCallback)

		{

			// The delegate is marshaled to a function pointer, so the caller must hold a reference
			// for as long as native code may invoke it.
			int ret = RegisterAttachCallbackExternal(lpAttachCallback);

			// The code is the DLL's return value, not WSAGetLastError.
			if(ret != 0)

				throw new InvalidOperationException("Could not register attach callback. Error: 0x" + ret.ToString("x8"));

		}



		public static void RegisterAttachCallback(IntPtr lpAttachCallback)

		{

			// The pointer is passed through as is; the caller keeps it valid.
			int ret = RegisterAttachCallbackExternal(lpAttachCallback);

			if(ret != 0)

				throw new InvalidOperationException("Could not register attach callback. Error: 0x" + ret.ToString("x8"));

		}



		public static void RegisterDetachCallback(DetachCallbackDelegate lpDetachCallback)

		{

			// Same lifetime rule as the attach delegate.
			int ret = RegisterDetachCallbackExternal(lpDetachCallback);

			if(ret != 0)

				throw new InvalidOperationException("Could not register detach callback. Error: 0x" + ret.ToString("x8"));

		}



		public static void RegisterDetachCallback(IntPtr lpDetachCallback)

		{

			int ret = RegisterDetachCallbackExternal(lpDetachCallback);

			if(ret != 0)

				throw new InvalidOperationException("Could not register detach callback. Error: 0x" + ret.ToString("x8"));

		}

	}

}
