/*
 * Gets a control's window handle as Mouse.GetCapture's result while the control holds mouse
 * capture; CloseHandle wraps the CoreDll export.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class Handles
	{
		private Handles()
		{
		}

		[DllImport("CoreDll.dll", SetLastError = true)] public static extern int CloseHandle(IntPtr handle);

		public static IntPtr GetWindowHandle(Control ctrl)
		{
			if(ctrl == null)
				throw new ArgumentNullException("ctrl", "Control must not be null");

			bool hadCapture = ctrl.Capture;

			try
			{
				if(!hadCapture)
					ctrl.Capture = true;

				return Mouse.GetCapture();
			}
			finally
			{
				// Only capture this method took is released, so a control already capturing keeps
				// it.
				if(!hadCapture)
					ctrl.Capture = false;
			}
		}
	}
}
