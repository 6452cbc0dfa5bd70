/*
 * Wraps CoreDll's keybd_event together with the KEYEVENTF flag bits for its dwFlags argument, such
 * as KEYEVENTF_KEYUP to send a key release.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>keyboard utilities</summary>
	public class Keyboard
	{
		#region Constants
		public const int KEYEVENTF_EXTENDEDKEY = 0x1;
		public const int KEYEVENTF_KEYUP = 0x2;
		public const int KEYEVENTF_SILENT = 0x4;
		#endregion

		private Keyboard()
		{
		}

		#region Functions
		[DllImport("CoreDll.dll")]
		public extern static void keybd_event ( byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
		#endregion
	}
}
