using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class Mouse
	{
		#region Constants
		/// <summary>
		/// Flags combine with OR. Each DOWN must be followed by the matching UP, or the button
		/// stays pressed.
		/// </summary>
		public const int MOUSEEVENTF_MOVE = 0x0001;
		public const int MOUSEEVENTF_LEFTDOWN = 0x0002;
		public const int MOUSEEVENTF_LEFTUP = 0x0004;
		public const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
		public const int MOUSEEVENTF_RIGHTUP = 0x0010;
		public const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;
		public const int MOUSEEVENTF_MIDDLEUP = 0x0040;
		public const int MOUSEEVENTF_XDOWN = 0x0080;
		public const int MOUSEEVENTF_XUP = 0x0100;
		/// <summary>
		/// With this flag, dwData is the wheel delta in multiples of 120; negative values scroll
		/// the other way.
		/// </summary>
		public const int MOUSEEVENTF_WHEEL = 0x0800;
		public const int MOUSEEVENTF_VIRTUALDESK = 0x4000;
		/// <summary>
		/// With this flag, dx and dy are normalised to 0..65535 across the screen rather than
		/// pixels; 32768 is mid-screen. Without it they are relative movements.
		/// </summary>
		public const int MOUSEEVENTF_ABSOLUTE = 0x8000;
		#endregion

		private Mouse()
		{
		}

		#region Functions

		/// <summary>retrieves the current double-click time for the mouse</summary>
		[DllImport("CoreDll.dll")]
		public extern static int GetDoubleClickTime();

		/// <summary>retrieves a handle of the window that has captured the mouse</summary>
		[DllImport("CoreDll.dll")]
		public extern static IntPtr GetCapture();

		/// <summary>retrieves previous mouse positions</summary>
		[DllImport("CoreDll.dll")]
		public extern static int GetMouseMovePoints (
			Rectangles.POINT[] pptBuf,  // array of points for storing the previous mouse pointer positions, in screen coordinates
			int nBufPoints,  // number of points in the array pointed to by the ppt parameter
			ref int pnPointsRetrieved  // number of previous mouse points that are returned in the buffer pointed to by the ppt parameter
			);
		
		/// <summary>synthesizes mouse motion and button clicks</summary>
		[DllImport("CoreDll.dll")]
		public extern static void mouse_event(
			int dwFlags,  // flags specifying various motion/click variants
			int dx,  // horizontal mouse position or position change, depending on the setting of MOUSEEVENTF_ABSOLUTE
			int dy,  // vertical mouse position or position change, depending on the setting of MOUSEEVENTF_ABSOLUTE
			int dwData,  // wheel movement delta (in WHEEL_DELTA units), or additional button flags if MOUSEEVENTF_XDOWN and MOUSEEVENTF_XUP are specified
			int dwExtraInfo  // additional data associated with the mouse event
			);

		/// <summary>releases the mouse capture from a window and restores normal mouse input processing. A window that has captured the mouse receives all mouse input, regardless of the cursor position</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int ReleaseCapture();

		/// <summary>sets the mouse capture to the specified window belonging to the current thread. set 'appropriately' on each MOUSEDOWN event and call ReleaseCapture on a MOUSEUP event - only one window at any moment can capture the mouse</summary>
		[DllImport("CoreDll.dll")]
		public extern static IntPtr SetCapture(
			IntPtr hWnd  // handle of the window in the current thread that is to capture the mouse
			);
		#endregion
	}
}
