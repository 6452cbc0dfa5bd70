using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>the windowing method of GDI</summary>
	public class Windows
	{
		/// <summary>
		/// Static native calls only. GetClientRect's right and bottom are already width and height.
		/// GetWindowRect needs subtraction: left 10, right 250 gives a width of 240.
		/// </summary>
		private Windows()
		{
		}

		#region Functions

		/// <summary>returns a handle to the desktop window. The desktop window covers the entire screen. The desktop window is the area on top of which other windows are painted.</summary>
		[DllImport("CoreDll.dll")]
		public extern static IntPtr GetDesktopWindow();

		/// <summary>retrieves the coordinates of a window's client area. the client coordinates specify the upper-left and lower-right corners of the client area. because client coordinates are relative to the upper-left corner of a window's client area, the coordinates of the upper-left corner are (0,0)</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int GetClientRect(IntPtr hWnd, ref Rectangles.RECT lpRect);

		/// <summary>retrieves the coordinates of the window in the coordinates if the desktop window (meaning, top-left is not 0,0)</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int GetWindowRect(IntPtr hWnd, ref Rectangles.RECT lpRect);

		/// <summary>determines whether a window handle identifies an existing window</summary>
		[DllImport("Coredll.dll")]
		public extern static int IsWindow(IntPtr hWnd);
		#endregion
	}
}
