using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Communication
{
	/// <summary>
	/// Enumerates/enables discovery of remote USB hosts.
	/// </summary>
	public sealed class UsbEnumerator : IDisposable
	{
		#region Private Variables
		/// <summary>
		/// String name of event fired when USB host is connected.
		/// </summary>
		private const String EVENTNAME_USBSOCKETS_CONNECTEVENT = "USBSOCKETS_DEVICE_ATTACH";

		/// <summary>
		/// String name of event fired when USB host is disconnected.
		/// </summary>
		private const String EVENTNAME_USBSOCKETS_DISCONNECTEVENT = "USBSOCKETS_DEVICE_DETACH";

		/// <summary>
		/// Stores number of UsbEnumerator instances in existance (yes technically only one should ever exist but object may have futher use later).
		/// </summary>
		private static int nInstances = 0;

		/// <summary>
		/// Event handler for attach event.
		/// </summary>
		private UsbConnectedEventHandler onUsbConnected;

		/// <summary>
		/// Event handler for detach event.
		/// </summary>
		private UsbDisconnectedEventHandler onUsbDisconnected;

		/// <summary>
		/// Handle to named connect event.
		/// </summary>
		private IntPtr connectEvent;

		/// <summary>
		/// Handle to named disconect event.
		/// </summary>
		private IntPtr disconnectEvent;

		/// <summary>
		/// Handle to unnamed exit event, used to cleanly exit thread operation.
		/// </summary>
		private IntPtr stopWaitEvent;

		/// <summary>
		/// Thread object, for firing events when a USB host is connected/disconnected.
		/// </summary>
		private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread eventThread;

		/// <summary>
		/// Singleton instance variable.
		/// </summary>
		private volatile static UsbEnumerator instance;
		#endregion

		#region Win32 API Functions
		/// <summary>
		/// Waits for multiple handles.
		/// </summary>
		/// <param name="nCount">Number of handles to wait on.</param>
		/// <param name="lpHandles">Ptr to array of handles to wait on.</param>
		/// <param name="bWaitAll">Wait for all or any (boolean).</param>
		/// <param name="dwMilliseconds">Timeout (-1 for wait forever).</param>
		/// <returns>Index of event being waited on that has succeeded (or not).</returns>
		[DllImport("coredll.dll")]
		private static extern int WaitForMultipleObjects(int nCount, IntPtr lpHandles, int bWaitAll, int dwMilliseconds);

		/// <summary>
		/// Sets the last error code stored in thread local storage.
		/// </summary>
		/// <param name="dwErrCode">An application-defined error code.</param>
		[DllImport("coredll.dll")]
		private static extern void SetLastError(int dwErrCode);

		/// <summary>
		/// Retrieves the data value stored with an event.
		/// </summary>
		/// <param name="hEvent">Handle to the event.</param>
		/// <returns>Data value associated with the event.</returns>
		[DllImport("coredll.dll")]
		private static extern int GetEventData(IntPtr hEvent);
		#endregion

		/// <summary>
		/// Handles connect and disconnect events from remote host list and triggers an event for external handling.
		/// </summary>
		private void EventThread()
		{
			unsafe
			{
				// The stop event is at index 0 so that it wins when several events are signalled
				// together, since the wait reports the lowest signalled index.
				IntPtr* eventHandles = stackalloc IntPtr[3];
				eventHandles[0] = stopWaitEvent;
				eventHandles[1] = connectEvent;
				eventHandles[2] = disconnectEvent;
				while (true)
				{
					// A wait flag of 0 returns when any handle is signalled, and -1 waits with no
					// timeout. The events are auto-reset, so each wake consumes that signal.
					int returnValue = WaitForMultipleObjects(3, new IntPtr(eventHandles), 0, -1);
					// The -1 result also means the wait failed. Ending the thread then stops it
					// from spinning on a wait that keeps failing.
					if ((returnValue == 0) || (returnValue == General.INVALID_HANDLE_VALUE.ToInt32()))		// stop wait event has been signalled
					{
						break;
					}
					// Handlers run on this thread, and no further events are noticed until they
					// return.
					if (returnValue == 1)			// connection event has been signalled
					{
						AttachCallback(GetEventData(eventHandles[1]));
					}
					if (returnValue == 2)			// disconnection event has been signalled
					{
						DetachCallback(GetEventData(eventHandles[2]));
					}
				}
			}
		}

		/// <summary>
		/// Constructor to initialise event handlers and start threads for event monitoring.
		/// </summary>
		private UsbEnumerator()
		{
			UnmanagedSockets.WSAStartup();
			// The error is cleared first so that the check below reads only what CreateEvent set.
			UsbEnumerator.SetLastError(Error.ERROR_SUCCESS);
			connectEvent = Synchronisation.CreateEvent(null, 0, 0, UsbEnumerator.EVENTNAME_USBSOCKETS_CONNECTEVENT);
			// The named events must already exist, because opening them has to report
			// ERROR_ALREADY_EXISTS. If this call creates them fresh, construction fails.
			if ((connectEvent == General.INVALID_HANDLE_VALUE) || (Error.GetLastError() != Error.ERROR_ALREADY_EXISTS))
			{
				throw new InvalidOperationException("Could not open connect event. GetLastError() = " + Error.GetLastError().ToString("x8"));
			}
			UsbEnumerator.SetLastError(Error.ERROR_SUCCESS);
			disconnectEvent = Synchronisation.CreateEvent(null, 0, 0, UsbEnumerator.EVENTNAME_USBSOCKETS_DISCONNECTEVENT);
			if ((disconnectEvent == General.INVALID_HANDLE_VALUE) || (Error.GetLastError() != Error.ERROR_ALREADY_EXISTS))
			{
				throw new InvalidOperationException("Could not open disconnect event. GetLastError() = " + Error.GetLastError().ToString("x8"));
			}
			// This unnamed event is private to this object and is signalled only by Dispose.
			stopWaitEvent = Synchronisation.CreateEvent(null, 0, 0, null);
			if (stopWaitEvent == General.INVALID_HANDLE_VALUE)
			{
				throw new InvalidOperationException("Could not create stopwait event. GetLastError() = " + Error.GetLastError().ToString("x8"));
			}
			eventThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(EventThread));
			eventThread.Name = "PRIROLOR.BasicEnv.Communication.UsbEnumerator.EventThread";
			eventThread.Start();
			eventThread.SetThreadQuantum(0);
		}

		/// <summary>
		/// Returns a unique instance of the USB enumerator object, use this to sign up for USB connection events.
		/// </summary>
		/// <returns>USB enumerator object.</returns>
		public static UsbEnumerator TheEnumerator
		{
			get
			{
				lock (typeof(UsbEnumerator))
				{
					// The counter counts calls to this getter, not objects. Each get must be
					// matched by one Dispose. For example, after three gets, only the third
					// Dispose stops the thread and closes the handles.
					if (UsbEnumerator.nInstances == 0)
					{
						UsbEnumerator.instance = new UsbEnumerator();
					}
					UsbEnumerator.nInstances++;
				}
				// The field is volatile, so this read outside the lock sees the stored instance.
				return UsbEnumerator.instance;
			}
		}

		/// <summary>
		/// Retrieves an array containing the currently connected USBSocket capable hosts.
		/// </summary>
		/// <returns>An array of UsbAddresses (which identify the usb based remote hosts).</returns>
		public UsbAddress[] Connections
		{
			get { return UnmanagedSockets.GetUsbHostList(); }
		}

		/// <summary>
		/// Event handler for USB connect events.
		/// </summary>
		public event UsbConnectedEventHandler OnUsbConnected
		{
			// Synchronized locks this object, so adding and removing handlers are serialised with
			// each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onUsbConnected += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onUsbConnected -= value; }
		}

		/// <summary>
		/// Event handler for USB disconnect events.
		/// </summary>
		public event UsbDisconnectedEventHandler OnUsbDisconnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onUsbDisconnected += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onUsbDisconnected -= value; }
		}

		/// <summary>
		/// Handles attaches.
		/// </summary>
		/// <param name="address">Generic address of new connection.</param>
		private void AttachCallback(int address)
		{
			// This runs on the event thread, not on the thread that subscribed.
			if (onUsbConnected != null)
			{
				UsbAddress usbAddress = new UsbAddress(address);
				onUsbConnected(this, usbAddress);
			}
		}

		/// <summary>
		/// Handles detaches.
		/// </summary>
		/// <param name="address">Generic address of disconnected host.</param>
		private void DetachCallback(int address)
		{
			if (onUsbDisconnected != null)
			{
				UsbAddress usbAddress = new UsbAddress(address);
				onUsbDisconnected(this, usbAddress);
			}
		}

		/// <summary>
		/// Finalizer.
		/// </summary>
		~UsbEnumerator()
		{
			Dispose(false);
		}

		#region IDisposable Implementation
		public void Dispose()
		{
			lock (typeof(UsbEnumerator))
			{
				// Earlier calls only decrement the count and leave the thread and events running.
				if (--UsbEnumerator.nInstances == 0)
				{
					GC.SuppressFinalize(this);
					Dispose(true);
				}
			}
		}

		private void Dispose(bool disposing)
		{
			// Dispose() already holds this lock when it calls here, and Monitor locks are
			// reentrant, so there is no deadlock.
			lock (typeof(UsbEnumerator))
			{
				if (UsbEnumerator.instance != null)
				{
					// The stop event must be set before Join. Otherwise the thread stays in its
					// infinite wait and Join never returns.
					if (Synchronisation.SetEvent(stopWaitEvent) == 0)
					{
						throw new InvalidOperationException("Could not set stopwait event. GetLastError() = " + Error.GetLastError().ToString("x8"));
					}
					// The thread is joined before the handles are closed, so it is never left
					// waiting on closed handles.
					if (eventThread != null) { eventThread.Join(); }
					if (Handles.CloseHandle(stopWaitEvent) == 0)
					{
						throw new InvalidOperationException("Could not close stopwait event. GetLastError() = " + Error.GetLastError().ToString("x8"));
					}
					if (Handles.CloseHandle(disconnectEvent) == 0)
					{
						throw new InvalidOperationException("Could not close disconnect event. GetLastError() = " + Error.GetLastError().ToString("x8"));
					}
					if (Handles.CloseHandle(connectEvent) == 0)
					{
						throw new InvalidOperationException("Could not close connect event. GetLastError() = " + Error.GetLastError().ToString("x8"));
					}
					// This balances the WSAStartup call in the constructor.
					UnmanagedSockets.WSACleanup();
				}
			}
		}
		#endregion
	}
}
