using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Memory allocation and memory status.
	/// </summary>
	public class Memory
	{
		private Memory()
		{
		}

		/// <summary>
		/// Memory status in bytes; dwMemoryLoad is the percentage of physical memory in use.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MEMORYSTATUS
		{
			public int dwLength;
			public int dwMemoryLoad;
			public int dwTotalPhys;
			public int dwAvailPhys;
			public int dwTotalPageFile;
			public int dwAvailPageFile;
			public int dwTotalVirtual;
			public int dwAvailVirtual;
		}

		/// <summary>
		/// Retrieves the physical and virtual memory status.
		/// 
		/// WinCE API
		/// </summary>
		[DllImport("CoreDll.dll")]
		public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

		/// <summary>
		/// Allocates bytes from the heap (same as LocalAlloc on this platform).
		/// 
		/// WinCE API
		/// </summary>
		[DllImport("CoreDll.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
		public static extern IntPtr GlobalAlloc(int uFlags, int uBytes);

		/// <summary>
		/// Frees memory from GlobalAlloc; returns IntPtr.Zero on success.
		/// 
		/// WinCE API
		/// </summary>
		[DllImport("CoreDll.dll", EntryPoint = "LocalFree", SetLastError = true)]
		public static extern IntPtr GlobalFree(IntPtr hMem);
	}
}
