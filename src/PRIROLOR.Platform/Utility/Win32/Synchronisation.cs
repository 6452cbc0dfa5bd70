using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Summary description for Synchronisation.
	/// </summary>
	public class Synchronisation
	{
		/// <summary>
		/// Holds only static members, constants and nested types; the private constructor stops
		/// instances being made.
		/// </summary>
		private Synchronisation()
		{
		}

		/// <summary>
		/// -1 is 0xFFFFFFFF milliseconds, which means wait forever. Any other negative value is
		/// read as a large finite wait; -2 is 4294967294 ms, about 49.7 days.
		/// </summary>
		public const int INFINITE				= -1;
		/// <summary>
		/// A mutex whose owner ended without releasing it; the wait still succeeds and the caller
		/// now owns the mutex. For several handles, WAIT_ABANDONED_0 + i names handle i.
		/// </summary>
		public const int WAIT_ABANDONED			= 0x00000080;
		public const int WAIT_ABANDONED_0		= WAIT_ABANDONED;
		/// <summary>
		/// For several handles, WAIT_OBJECT_0 + i means handle i was signalled. From
		/// MsgWaitForMultipleObjectsEx, WAIT_OBJECT_0 + nCount means input is waiting; with nCount
		/// 2, a return of 2 is input, not a handle.
		/// </summary>
		public const int WAIT_OBJECT_0			= 0x00000000;
		public const int WAIT_TIMEOUT			= 0x00000102;
		/// <summary>
		/// Same value as INFINITE, but this one is a return value and INFINITE is a time-out
		/// argument.
		/// </summary>
		public const int WAIT_FAILED			= -1;

		/// <summary>
		/// Queue-status bits for dwWakeMask of MsgWaitForMultipleObjectsEx.
		/// </summary>
		public const int QS_KEY					= 0x0001;
		public const int QS_MOUSEMOVE			= 0x0002;
		public const int QS_MOUSEBUTTON			= 0x0004;
		public const int QS_POSTMESSAGE			= 0x0008;
		public const int QS_TIMER				= 0x0010;
		public const int QS_PAINT				= 0x0020;
		public const int QS_SENDMESSAGE			= 0x0040;
		/// <summary>
		/// The combined masks are unions of the bits above. QS_INPUT is 0x2|0x4|0x1 = 0x07,
		/// QS_ALLEVENTS is 0x07|0x08|0x10|0x20 = 0x3F, and QS_ALLINPUT is 0x7F, which adds
		/// QS_SENDMESSAGE.
		/// </summary>
		public const int QS_MOUSE				= (QS_MOUSEMOVE | QS_MOUSEBUTTON);
		public const int QS_INPUT				= (QS_MOUSE | QS_KEY);
		public const int QS_ALLEVENTS			= (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT);
		public const int QS_ALLINPUT			= (QS_SENDMESSAGE | QS_PAINT | QS_TIMER | QS_POSTMESSAGE | QS_MOUSEBUTTON | QS_MOUSEMOVE | QS_KEY);

		/// <summary>
		/// Makes the wait return when input is already in the queue, not only when new input
		/// arrives.
		/// </summary>
		public const int MWMO_INPUTAVAILABLE	= 0x0004;

		/// <summary>
		/// Acquires ownership of the specified critical section object. The function will wait for ownership of the 
		/// object, even if it is currently owned by another thread in the system. If, however, the same thread owns 
		/// the critical section more than once, the function will not block the thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the CRITICAL_SECTION structure that will become the owner of 
		/// the specified critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void EnterCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

		/// <summary>
		/// Acquires ownership of the specified critical section object. The function will wait for ownership of the 
		/// object, even if it is currently owned by another thread in the system. If, however, the same thread owns 
		/// the critical section more than once, the function will not block the thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the CRITICAL_SECTION structure that will become the owner of 
		/// the specified critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void EnterCriticalSection(IntPtr lpCriticalSection);

		/// <summary>
		/// Creates or opens a named or unnamed event object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpEventAttributes">Pointer to a SECURITY_ATTRIBUTES structure that determines whether or 
		/// not the returned handle can be inherited by child processes. If lpEventAttributes is NULL, the handle cannot be inherited. </param>
		/// <param name="bManualReset">If TRUE, the function creates a manual reset event object, 
		/// which requires the use of the ResetEvent function to set the event state to nonsignaled
		/// If FALSE, the function creates an auto-reset event object, and system automatically resets the event state 
		/// to nonsignaled after a single waiting thread has been released.</param>
		/// <param name="bInitialState">If TRUE, the initial state of the event object is signaled; otherwise, nonsignaled</param>
		/// <param name="lpName">Pointer to a null-terminated string that specifies the name of the event object. 
		/// The remainder of an event object name can contain any characters except the backslash path-separator character (\).
		/// If lpName is NULL, the event object is created without a name</param>
		/// <returns>If the function succeeds, the return value is a handle to the event object.
		/// If the function fails, the return value is NULL</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern IntPtr CreateEvent(ref Security.SECURITY_ATTRIBUTES lpEventAttributes,
			int bManualReset, int bInitialState, [MarshalAs(UnmanagedType.LPTStr)] string lpName);

		/// <summary>
		/// Creates or opens a named or unnamed event object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpEventAttributes">Pointer to a SECURITY_ATTRIBUTES structure that determines whether or 
		/// not the returned handle can be inherited by child processes. If lpEventAttributes is NULL, the handle cannot be inherited. </param>
		/// <param name="bManualReset">If TRUE, the function creates a manual reset event object, 
		/// which requires the use of the ResetEvent function to set the event state to nonsignaled
		/// If FALSE, the function creates an auto-reset event object, and system automatically resets the event state 
		/// to nonsignaled after a single waiting thread has been released.</param>
		/// <param name="bInitialState">If TRUE, the initial state of the event object is signaled; otherwise, nonsignaled</param>
		/// <param name="lpName">Pointer to a null-terminated string that specifies the name of the event object. 
		/// The remainder of an event object name can contain any characters except the backslash path-separator character (\).
		/// If lpName is NULL, the event object is created without a name</param>
		/// <returns>If the function succeeds, the return value is a handle to the event object.
		/// If the function fails, the return value is NULL</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern IntPtr CreateEvent(int [] lpEventAttributes, int bManualReset, int bInitialState,
			[MarshalAs(UnmanagedType.LPTStr)] string lpName);

		/// <summary>
		/// Releases ownership of the specified critical section object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void DeleteCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

		/// <summary>
		/// Releases ownership of the specified critical section object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void DeleteCriticalSection(IntPtr lpCriticalSection);

		/// <summary>
		/// Initializes a critical section object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void InitializeCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

		/// <summary>
		/// Initializes a critical section object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void InitializeCriticalSection(IntPtr lpCriticalSection);

		/// <summary>
		/// Releases ownership of the specified critical section object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the CRITICAL_SECTION structure representing the critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void LeaveCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

		/// <summary>
		/// Releases ownership of the specified critical section object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to the CRITICAL_SECTION structure representing the critical section object</param>
		[DllImport("CoreDll.dll")]
		public static extern void LeaveCriticalSection(IntPtr lpCriticalSection);

		/// <summary>
		/// Returns when any of the handles are signaled, input is available in the calling thread's input queue
		/// if dwWakeMask is set, or the time-out interval has elapsed. If a message is available, the control returns
		/// immediately, but threads awakened by queue status will not wait - that is why the dwWakeMask
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="nCount">Number of object handles in the array pointed to by pHandles</param>
		/// <param name="pHandles">Pointer to an array of temporary object handles</param>
		/// <param name="dwMilliseconds">Time-out interval, in milliseconds. The function returns if the interval 
		/// elapses, even if the conditions specified by the dwWakeMask parameter are not met</param>
		/// <param name="dwWakeMask">Input queue of the current thread for which the function is to return when an 
		/// input message has been received. Value can be a combination of QS_KEY, QS_MOUSEMOVE, QS_MOUSEBUTTON,
		/// QS_POSTMESSAGE, QS_TIMER, QS_PAINT, QS_SENDMESSAGE, QS_MOUSE, QS_INPUT, QS_ALLEVENTS, QS_ALLPOSTMESSAGE</param>
		/// <param name="dwFlags">Reserved for future use and must be zero</param>
		/// <returns>SUCCESS: The return value indicates the signaled handle that satisfied the wait
		/// The value of WAIT_OBJECT_0 (Same as WaitForAny) indicates that an object was signaled.
		/// The value of nCount indicates that there is input available in the queue
		/// FAILURE: The value WAIT_FAILED is returned if there is an error</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int MsgWaitForMultipleObjectsEx(int nCount, int [] pHandles,
			int dwMilliseconds, int dwWakeMask, int dwFlags);

		/// <summary>
		/// Sets the specified event object to the signaled state, and then resets it to the nonsignaled state after releasing the appropriate number of waiting thread(s).
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hEvent">Handle to the event object. The event handle must have the EVENT_MODIFY_STATE access right for the function to succeed</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int PulseEvent(IntPtr hEvent);

		/// <summary>
		/// Sets the specified event object to the nonsignaled state.
		/// 
		/// Win32 API (See Win32Wrap)
		/// </summary>
		/// <param name="hEvent">Handle to the event object to be reset</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("Win32Wrap.dll", EntryPoint="BKResetEvent", SetLastError=true)]
		public static extern int ResetEvent(IntPtr hEvent);

		/// <summary>
		/// Sets the specified event object to the signaled state.
		/// 
		/// Win32 API (See Win32Wrap)
		/// </summary>
		/// <param name="hEvent">Handle to the event object. The event handle must have the EVENT_MODIFY_STATE access right for the function to succeed</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("Win32Wrap.dll", EntryPoint="BKSetEvent", SetLastError=true)]
		public static extern int SetEvent(IntPtr hEvent);

		/// <summary>
		/// Attempts to acquire ownership of the specified critical section object without blocking.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to a CRITICAL_SECTION structure representing the critical section object</param>
		/// <returns>If the function succeeds, the current thread has acquired the critical section and the return value is non-zero
		/// If the function fails, the current thread did not acquire the critical section and the return value is zero</returns>
		[DllImport("CoreDll.dll")]
		public static extern int TryEnterCriticalSection(ref CRITICAL_SECTION lpCriticalSection);

		/// <summary>
		/// Attempts to acquire ownership of the specified critical section object without blocking.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpCriticalSection">Pointer to a CRITICAL_SECTION structure representing the critical section object</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("CoreDll.dll")]
		public static extern int TryEnterCriticalSection(IntPtr lpCriticalSection);

		/// <summary>
		/// Returns when either the specified object is set to signaled or the time-out interval elapses.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hHandle">Handle to the object</param>
		/// <param name="dwMilliseconds">Time-out interval, in milliseconds. If a nonzero value is specified, the 
		/// function waits until the object is signaled or the interval elapses.If zero is specified, the function 
		/// does not enter a wait state if the object is not signaled; it always returns immediately. If dwMilliseconds 
		/// is INFINITE (Defined in constants), the function will return only when the specified object is signaled</param>
		/// <returns>SUCCESS: WAIT_ABANDONED
		/// SUCCESS: WAIT_OBJECT_0
		/// SUCCESS: WAIT_TIMEOUT
		/// FAILURE: WAIT_FAILED</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

		/// <summary>
		/// The null literal cannot bind to the ref SECURITY_ATTRIBUTES overload, so this calls the
		/// int[] overload, and the handle cannot be inherited. If an event with this name already
		/// exists, its handle is returned, both bool arguments are ignored and the last error is
		/// ERROR_ALREADY_EXISTS. IntPtr.Zero means failure. The caller owns the handle and closes
		/// it with File.CloseHandle.
		/// </summary>
		public static IntPtr CreateEvent(bool manualReset, bool initialState, string name)
		{
			// Native BOOL parameters are ints, so each bool is turned into 1 or 0.
			return CreateEvent(null, manualReset ? 1 : 0, initialState ? 1 : 0, name);
		}

		/// <summary>
		/// With no name, every call creates a new, separate event that other processes cannot open
		/// by name.
		/// </summary>
		public static IntPtr CreateEvent(bool manualReset, bool initialState)
		{
			return CreateEvent(null, manualReset ? 1 : 0, initialState ? 1 : 0, null);
		}

		/// <summary>
		/// Five ints make 20 bytes, in native field order. The system keeps using this storage
		/// between calls, so it must stay at one address from InitializeCriticalSection to
		/// DeleteCriticalSection. Memory from Marshal.AllocHGlobal, used through the IntPtr
		/// overloads, gives a fixed address. Each Enter needs a matching Leave, because a thread
		/// may enter again while it already owns the section.
		/// </summary>
		public struct CRITICAL_SECTION
		{
			/// <summary>
			/// Written by the system; the values are only a snapshot and are never set from managed
			/// code.
			/// </summary>
			public int LockCount;
			public int OwnerThread;
			public int hCrit;
			public int needtrap;
			public int dwReserved;
		}
	}
}
