using System;
using System.Runtime.InteropServices;

namespace PInvokeLibrary
{
	/// <summary>
	/// Local heap allocation of coredll, used for the wave data blocks.
	/// </summary>
	public class Memory
	{
		private Memory()
		{
		}

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr LocalAlloc(int uFlags, uint uBytes);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr LocalFree(IntPtr hMem);
	}
}
