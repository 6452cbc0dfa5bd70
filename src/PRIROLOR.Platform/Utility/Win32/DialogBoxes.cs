/*
 * Exposes CoreDll's IsDialogMessage as a static import on a class that cannot be instantiated.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class DialogBoxes
	{
		[DllImport("CoreDll.dll")]
		public extern static int IsDialogMessage ( IntPtr hWnd, ref Messages.MSG  lpMsg);

		private DialogBoxes()
		{
		}
	}
}
