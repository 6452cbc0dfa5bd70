using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Kernel services: OEM IO controls and debug output.
	/// </summary>
	public class Kernel
	{
		private Kernel()
		{
		}

		/// <summary>
		/// Sends an IO control code to the OEM adaptation layer of the kernel.
		/// 
		/// WinCE API
		/// </summary>
		/// <returns>Nonzero on success, zero on failure (see GetLastError)</returns>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public static extern int KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize,
			IntPtr lpOutBuf, int nOutBufSize, IntPtr lpBytesReturned);

		/// <summary>
		/// Writes a text to the debug output.
		/// 
		/// WinCE API
		/// </summary>
		[DllImport("CoreDll.dll", CharSet = CharSet.Unicode)]
		public static extern void NKDbgPrintfW(string lpszFmt);
	}
}
