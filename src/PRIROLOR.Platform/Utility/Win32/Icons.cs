using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Each array needs room for nIcons handles. The returned icon handles belong to the caller,
	/// which must free them with DestroyIcon.
	/// </summary>
	public class Icons
	{
		/// <summary>
		/// not supported on CE, only to expose CE .NET Icon.Extract functionality
		/// </summary>
		[DllImport("Shell32.DLL", CharSet = CharSet.Auto)]
		public extern static IntPtr ExtractIconEx(
			// pointer to a null-terminated string that specifies the path and filename from which icons are to be extracted
			String lpszFile,
			// specifies the zero-based index of the first icon to extract
			int nIconIndex,
			// array of handles to icons that the function extracts from the file specified by lpszFile parameter
			IntPtr[] phiconLarge,
			// array of handles to icons that the function extracts from the file specified by lpszFile parameter
			IntPtr[] phiconSmall,
			// specifies the number of icons to extract
			int nIcons);

		private Icons()
		{
		}
	}
}
