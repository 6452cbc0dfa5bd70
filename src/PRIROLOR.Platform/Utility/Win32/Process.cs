using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Constants and structures needed to use Processes.
	/// 
	/// WinCE Version
	/// 
	/// NOTE: - 
	/// Because of the vagaries of C#, this assumes that at the time the lppiProcInfo function
	/// is called, the structure is already zeroed out.
	/// </summary>
	public class Process
	{
		/// <summary>
		/// Holds only static members, constants and nested types; the private constructor stops
		/// instances being made.
		/// </summary>
		private Process()
		{
		}

		/// <summary>
		/// Access rights for fdwAccess of OpenProcess; they are bit flags and may be ORed.
		/// </summary>
		public const int PROCESS_TERMINATE					= 0x0001;
		public const int PROCESS_CREATE_THREAD				= 0x0002;
		public const int PROCESS_SET_SESSIONID				= 0x0004;
		public const int PROCESS_VM_OPERATION				= 0x0008;
		public const int PROCESS_VM_READ					= 0x0010;
		public const int PROCESS_VM_WRITE					= 0x0020;
		public const int PROCESS_DUP_HANDLE					= 0x0040;
		public const int PROCESS_CREATE_PROCESS				= 0x0080;
		public const int PROCESS_SET_QUOTA					= 0x0100;
		public const int PROCESS_SET_INFORMATION			= 0x0200;
		public const int PROCESS_QUERY_INFORMATION			= 0x0400;
		public const int PROCESS_SUSPEND_RESUME				= 0x0800;
		/// <summary>
		/// 0x000F0000 (standard rights) | 0x00100000 (synchronize) | 0x0FFF (every process-specific
		/// right) = 0x1F0FFF.
		/// </summary>
		public const int PROCESS_ALL_ACCESS					= 0x1f0FFF;

		/// <summary>
		/// STARTF flags belong in the dwFlags member of a STARTUPINFO structure, not in fdwCreate.
		/// </summary>
		public const int STARTF_USESHOWWINDOW				= 0x00000001;
		public const int STARTF_USESIZE						= 0x00000002;
		public const int STARTF_USEPOSITION					= 0x00000004;
		public const int STARTF_USECOUNTCHARS				= 0x00000008;
		public const int STARTF_USEFILLATTRIBUTE			= 0x00000010;
		public const int STARTF_RUNFULLSCREEN				= 0x00000020;
		public const int STARTF_FORCEONFEEDBACK				= 0x00000040;
		public const int STARTF_FORCEOFFFEEDBACK			= 0x00000080;
		public const int STARTF_USESTDHANDLES				= 0x00000100;
		public const int STARTF_USEHOTKEY					= 0x00000200;

		/// <summary>
		/// Creation flags are ORed into fdwCreate of CreateProcess.
		/// </summary>
		public const int DEBUG_PROCESS						= 0x00000001;
		public const int DEBUG_ONLY_THIS_PROCESS			= 0x00000002;
		/// <summary>
		/// The new process's primary thread does not run until ResumeThread is called on hThread
		/// from PROCESS_INFORMATION.
		/// </summary>
		public const int CREATE_SUSPENDED					= 0x00000004;
		public const int DETACHED_PROCESS					= 0x00000008;
		public const int CREATE_NEW_CONSOLE					= 0x00000010;

		public const int CREATE_NEW_PROCESS_GROUP			= 0x00000200;

		public const int CREATE_UNICODE_ENVIRONMENT			= 0x00000400;

		public const int CREATE_SEPARATE_WOW_VDM			= 0x00000800;
		public const int CREATE_SHARED_WOW_VDM				= 0x00001000;
		public const int CREATE_FORCEDOS					= 0x00002000;

		public const int CREATE_BREAKAWAY_FROM_JOB			= 0x01000000;
		public const int CREATE_PRESERVE_CODE_AUTHZ_LEVEL	= 0x02000000;
		public const int CREATE_DEFAULT_ERROR_MODE			= 0x04000000;
		public const int CREATE_NO_WINDOW					= 0x08000000;

		/// <summary>
		/// The top bit is set, so unchecked keeps it as a negative int.
		/// </summary>
		public const int CREATE_IGNORE_SYSTEM_DEFAULT		= unchecked((int)0x80000000);

		/// <summary>
		/// Creates a new process and its primary thread. The new process runs in the security context of the 
		/// calling process.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpszImageName">Pointer to a null-terminated string that specifies the module to execute. 
		/// The specified module can be a Window Mobile application. The module name must be the full path name</param>
		/// <param name="lpszCmdLine">Pointer to a null-terminated string that specifies the command line to be executed</param>
		/// <param name="lpsaProcess">Reserved.  This parameter is not supported and has no effect.</param>
		/// <param name="lpsaThread">Reserved.  This parameter is not supported and has no effect.  </param>
		/// <param name="fInheritHandles">Reserved.  This parameter is not supported and has no effect.  </param>
		/// <param name="fdwCreate">Specifies additional flags that control the priority class and the creation of the process.</param>
		/// <param name="lpvEnvironment">Pointer to the environment block for the new process.  Must be NULL.  </param>
		/// <param name="lpszCurDir">Pointer to a null-terminated string that specifies the full path and file name 
		/// of the current directory for the process.</param>
		/// <param name="lpsiStartInfo">Pointer to a STARTUPINFO structure. The dwFlags member should be NULL
		/// </param>
		/// <param name="lppiProcInfo">Pointer to a PROCESS_INFORMATION structure. This structure receives identification 
		/// information about the new process.</param>
		/// <returns>SUCCESS: TRUE
		/// FAILURE: FALSE (Use GetLastError to receive detailed information)</returns>
		[DllImport("CoreDll.dll", CharSet=CharSet.Auto, SetLastError=true)]
		[CLSCompliant(false)]
		public static extern unsafe int CreateProcess(string lpszImageName, StringBuilder lpszCmdLine,
			int [] lpsaProcess, int [] lpsaThread, bool fInheritHandles, int fdwCreate, void* lpvEnvironment,
			string lpszCurDir, int [] lpsiStartInfo, ref PROCESS_INFORMATION lppiProcInfo);

		/// <summary>
		/// Retrieves a pseudo handle for the current process.
		/// 
		/// Win32 API (See Win32Wrap)
		/// </summary>
		/// <returns>If the function succeeds, the return value is a pseudo handle to the current process</returns>
		[DllImport("Win32Wrap.dll", EntryPoint="BKGetCurrentProcess")]
		public static extern IntPtr GetCurrentProcess();

		/// <summary>
		/// Retrieves the process identifier of the calling process.
		/// 
		/// Win32 API (See Win32Wrap)
		/// </summary>
		/// <returns>The return value is the process identifier of the calling process</returns>
		[DllImport("Win32Wrap.dll", EntryPoint="BKGetCurrentProcessId")]
		public static extern int GetCurrentProcessId();

		/// <summary>
		/// Retrieves the termination status of the specified process.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hProcess">Handle to the process. The handle must have the PROCESS_QUERY_INFORMATION 
		/// access right for the process</param>
		/// <param name="lpExitCode">Pointer to a variable to receive the process termination status</param>
		/// <returns>If the function succeeds, the return value is nonzero
		/// If the function fails, the return value is zero</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int GetExitCodeProcess(IntPtr hProcess, ref int lpExitCode);

		/// <summary>
		/// Opens an existing local process object.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="fdwAccess">Access to the process object. This access right is checked against the 
		/// security descriptor for the process.</param>
		/// <param name="fInherit">Bequeath or not</param>
		/// <param name="IDProcess">Identifier of the local process to be opened</param>
		/// <returns>SUCCESS: The return value is a handle to the newly opened process object.
		/// FAILURE: The return value is NULL. To get extended error information, call GetLastError.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern IntPtr OpenProcess(int fdwAccess, int fInherit, int IDProcess);

		/// <summary>
		/// Terminates the specified process and all of its threads.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hProcess">Handle to the process to be terminated</param>
		/// <param name="uExitCode">Exit code to be used by the process and threads terminated</param>
		/// <returns>SUCCESS: nonzero
		/// FAILURE: 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int TerminateProcess(IntPtr hProcess, int uExitCode);

		/// <summary>
		/// Passed by ref, so the call sees whatever the structure already holds; new
		/// PROCESS_INFORMATION() gives the zeroed structure the class note relies on. Field order
		/// must match the native structure.
		/// </summary>
		public struct PROCESS_INFORMATION
		{
			/// <summary>
			/// Both handles returned belong to the caller and stay open until passed to
			/// File.CloseHandle.
			/// </summary>
			public IntPtr hProcess;
			public IntPtr hThread;
			/// <summary>
			/// The identifiers are not handles; OpenProcess turns a process identifier into a
			/// handle.
			/// </summary>
			public int dwProcessId;
			public int dwThreadId;
		}
	}
}
