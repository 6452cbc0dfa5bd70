using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Summary description for Thread.
	/// </summary>
	public class Thread
	{
		/// <summary>
		/// Holds only static members and constants; the private constructor stops instances being
		/// made.
		/// </summary>
		private Thread()
		{
		}

		/// <summary>
		/// GetExitCodeThread and GetExitCodeProcess report 259 while the target is still running. A
		/// thread or process that exits with code 259 therefore looks as if it has not ended.
		/// </summary>
		public const int STILL_ACTIVE						= 259;

		/// <summary>
		/// Access rights for thread handles; they are bit flags and may be ORed.
		/// </summary>
		public const int THREAD_TERMINATE					= 0x0001;
		public const int THREAD_SUSPEND_RESUME				= 0x0002;
		public const int THREAD_GET_CONTEXT					= 0x0008;
		public const int THREAD_SET_CONTEXT					= 0x0010;
		public const int THREAD_SET_INFORMATION				= 0x0020;
		public const int THREAD_QUERY_INFORMATION			= 0x0040;
		public const int THREAD_SET_THREAD_TOKEN			= 0x0080;
		public const int THREAD_IMPERSONATE					= 0x0100;
		public const int THREAD_DIRECT_IMPERSONATION		= 0x0200;
		/// <summary>
		/// 0x1F0000 (standard rights and synchronize) | 0x3FF (every thread-specific right) =
		/// 0x1F03FF.
		/// </summary>
		public const int THREAD_ALL_ACCESS					= 0x1f03FF;

		/// <summary>
		/// SuspendThread fails once a thread's suspend count would go above 127.
		/// </summary>
		public const int MAXIMUM_SUSPEND_COUNT				= 0x7f;

		/// <summary>
		/// Base-priority offsets on the -15 to 15 scale; they are not valid nPriority values for
		/// SetThreadPriority here.
		/// </summary>
		public const int THREAD_BASE_PRIORITY_LOWRT			= 15;
		public const int THREAD_BASE_PRIORITY_MAX			= 2;
		public const int THREAD_BASE_PRIORITY_MIN			= (-2);
		public const int THREAD_BASE_PRIORITY_IDLE			= (-15);

		/// <summary>
		/// On this platform a lower number is a higher priority: 0 is time-critical and 7 is idle.
		/// That is the reverse of the desktop numbering.
		/// </summary>
		public const int THREAD_PRIORITY_TIME_CRITICAL		= 0;
		public const int THREAD_PRIORITY_HIGHEST			= 1;
		public const int THREAD_PRIORITY_ABOVE_NORMAL		= 2;
		public const int THREAD_PRIORITY_NORMAL				= 3;
		public const int THREAD_PRIORITY_BELOW_NORMAL		= 4;
		public const int THREAD_PRIORITY_LOWEST				= 5;
		public const int THREAD_PRIORITY_ABOVE_IDLE			= 6;
		public const int THREAD_PRIORITY_IDLE				= 7;
		/// <summary>
		/// 0x7FFFFFFF is int.MaxValue, outside 0 to 7, so it cannot be mistaken for a real
		/// priority.
		/// </summary>
		public const int THREAD_PRIORITY_ERROR_RETURN		= 0x7fffffff;

		/// <summary>
		/// Gets the command line.
		/// 
		/// WinCE API
		/// </summary>
		/// <returns>SUCCESS: The returned pointer is owned by the system and should not be freed by the caller.
		/// FAILURE: NULL</returns>
		[DllImport("CoreDll.dll")]
		[CLSCompliant(false)]
		public static extern unsafe char* GetCommandLine();

		/// <summary>
		/// Retrieves the thread identifier of the calling thread.
		/// 
		/// Win32 API (See Win32Wrap)
		/// </summary>
		/// <returns>The return value is the thread identifier of the calling thread</returns>
		[DllImport("Win32Wrap.dll", EntryPoint="BKGetCurrentThreadId")]
		public static extern int GetCurrentThreadId();
	
		/// <summary>
		/// Returns the current priority of the specified object
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Handle to the thread whose priority value is to be returned</param>
		/// <returns>If the function succeeds, the return value is the thread's current priority value
		/// If the function fails, the return value is THREAD_PRIORITY_ERROR_RETURN</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int GetThreadPriority(IntPtr hThread);

		/// <summary>
		/// Retrieves timing information for the specified thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Thread whose timing information is sought</param>
		/// <param name="lpCreationTime">Pointer to a FILETIME structure that receives the creation time of the thread</param>
		/// <param name="lpExitTime">Pointer to a FILETIME structure that receives the exit time of the thread</param>
		/// <param name="lpKernelTime">Pointer to a FILETIME structure that receives the amount of time that the thread has executed in kernel mode</param>
		/// <param name="lpUserTime">Pointer to a FILETIME structure that receives the amount of time that the thread has executed in user mode</param>
		/// <returns>If the function is successful, the returned value is nonzero; otherwise, it is zero</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int GetThreadTimes(IntPtr hThread, ref Time.FILETIME lpCreationTime,
			ref Time.FILETIME lpExitTime, ref Time.FILETIME lpKernelTime, ref Time.FILETIME lpUserTime);
		/// <summary>
		/// Retrieves timing information for the specified thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Thread whose timing information is sought</param>
		/// <param name="lpCreationTime">Pointer to a FILETIME structure that receives the creation time of the thread</param>
		/// <param name="lpExitTime">Pointer to a FILETIME structure that receives the exit time of the thread</param>
		/// <param name="lpKernelTime">Pointer to a FILETIME structure that receives the amount of time that the thread has executed in kernel mode</param>
		/// <param name="lpUserTime">Pointer to a FILETIME structure that receives the amount of time that the thread has executed in user mode</param>
		/// <returns>If the function is successful, the returned value is nonzero; otherwise, it is zero</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int GetThreadTimes(IntPtr hThread, ref long lpCreationTime,
			ref long lpExitTime, ref long lpKernelTime, ref long lpUserTime);

		/// <summary>
		/// Retrieves the identifier of the thread that created the specified window and, optionally, the identifier of the process that created the window.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hWnd">Handle to the window</param>
		/// <param name="lpdwProcessId">Pointer to a 32-bit value that receives the process identifier. If this parameter 
		/// is not NULL, GetWindowThreadProcessId copies the identifier of the process to the 32-bit value; otherwise, 
		/// it does not</param>
		/// <returns>If the window was created by the calling thread, the return value is the calling thread's identifier. 
		/// Otherwise, the return value is the identifier of the thread that created the window.</returns>
		[DllImport("CoreDll.dll")]
		public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);

		/// <summary>
		/// Retrieves the termination status of the specified thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Thread handle</param>
		/// <param name="lpExitCode">Receives the thread termination status</param>
		/// <returns>If the function succeeds, the return value is nonzero. If the function fails, the return value is zero</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int GetExitCodeThread(IntPtr hThread, ref int lpExitCode);

		/// <summary>
		/// Decrements a thread's suspend count.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hTread">Thread to be restarted</param>
		/// <returns>The return value is the previous suspend count. If the specified thread is not currently suspended, 
		/// the return value is 0. If the function fails, the return value is (DWORD) 0xffffffff. To get extended 
		/// error information, use the GetLastError function</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int ResumeThread(IntPtr hTread);

		/// <summary>
		/// Sets the priority value for the specified thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Handle to the thread whose priority value is to be set</param>
		/// <param name="nPriority">Priority value for the thread. Value can be any of THREAD_PRIORITY_*</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int SetThreadPriority(IntPtr hThread, int nPriority);

		/// <summary>
		/// Suspends the specified thread
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hTread">Thread to be suspended</param>
		/// <returns>The return value is the thread's previous suspend count; otherwise, it is (DWORD) 0xFFFFFFFF.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int SuspendThread(IntPtr hTread);

		/// <summary>
		/// Terminates a thread using an exit code
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Thread to terminate</param>
		/// <param name="dwExitCode">Exit code for the thread</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int TerminateThread(IntPtr hThread, int dwExitCode);

		/// <summary>
		/// Retrieves the running quantum, in milliseconds, of the thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Handle of the thread whose running quantum to retrieve</param>
		/// <returns>If this function succeeds, the return value is greater than zero.
		/// If this function fails, the return value is 0. To get extended error information, use GetLastError.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int CeGetThreadQuantum(IntPtr hThread);

		/// <summary>
		/// Sets the current quantum value for the specified thread.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Handle of the thread whose quantum is being set</param>
		/// <param name="ms">New quantum, in milliseconds, for the specified thread. The lowest value is 5 ms or CE_THREAD_QUANTUM_IDLE. </param>
		/// <returns>If the function is successful, the return value is 1.
		/// If the function fails, the return value is 0. To get extended error information, use the GetLastError function.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		[CLSCompliant(false)]
		public static extern int CeSetThreadQuantum(IntPtr hThread, uint ms);

		/// <summary>
		/// Call with the thread to get the CPU time the thread used during execution
		/// 
		/// WinCE API
		/// </summary>
		/// <returns>Returns the Cpu time in seconds, else will throw an exception if not successful</returns>
		public static float GetThreadCpuTime()
		{
			// The calling thread's identifier is used as the handle value for GetThreadTimes.
			IntPtr hThread = new IntPtr(Win32.Thread.GetCurrentThreadId());
			
			// Throws InvalidOperationException if the thread times cannot be read.
			return GetThreadCpuTime(hThread);
		}

		/// <summary>
		/// Call with the thread handle to get the CPU time the thread used during execution
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hThread">Thread to retrieve cpu time for</param>
		/// <returns>Returns the Cpu time in seconds, else will throw an exception if not successful</returns>
		public static float GetThreadCpuTime(IntPtr hThread)
		{
			// The variables are set to 0 only because ref needs them assigned; the call overwrites
			// all four, and only the kernel and user times are used.
			long creationTime = 0;
			long exitTime = 0;
			long kernelTime = 0;
			long userTime = 0;

			// Each FILETIME is a 64-bit count of 100 ns units, so the long overload reads it
			// straight into a long. For example, kernel 2,500,000 plus user 7,500,000 is
			// 10,000,000 units, which is 1.0 s. The float result keeps about 7 significant digits,
			// so near 100000 s the steps are about 0.008 s.
			int result = GetThreadTimes(hThread, ref creationTime,
				ref exitTime, ref kernelTime, ref userTime);
			// Zero means failure. The error code is kept through SetLastError=true but is not put
			// into the exception, so it must be read with Marshal.GetLastWin32Error before any
			// other call.
			if ( result == 0 )
			{
				throw new InvalidOperationException("Win32.Thread.GetThreadCpuTime - Could not retrieve thread times using 'GetThreadTimes' Win32 API");
			}
			// Convert from 100 nanosecond intervals to seconds
			return (float)((kernelTime + userTime)*(1.0e-7));
		}
	}
}
