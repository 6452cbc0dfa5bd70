using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Defs and Apis used with Dynamic Link Libraries (DLL) and Modules.
	/// 
	/// WinCE
	/// </summary>
	public class DLL
	{
		/// <summary>
		/// Holds only static members; the private constructor stops instances being made. When the
		/// module path is cut off, GetModuleFileName returns nSize rather than the path length and
		/// leaves no terminator, so a return equal to the capacity passed means a larger
		/// StringBuilder is needed.
		/// </summary>
		private DLL()
		{
		}

		/// <summary>
		/// Retrieves the fully qualified path for the file that contains the specified module.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hModule">Handle to the module whose file name is being requested</param>
		/// <param name="lpFilename">Pointer to a buffer that receives the fully qualified path of the module</param>
		/// <param name="nSize">Specifies the size, in characters, of the buffer pointed to by lpFilename</param>
		/// <returns>If the function succeeds, the return value is the length of the string copied to the buffer, 
		/// in characters. If the length is greater than the size of the buffer, the return value is the size of the buffer, 
		/// and the string will be not null-terminated. If the function fails, the return value is zero.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		[CLSCompliant(false)]
		public static extern int GetModuleFileName(IntPtr hModule, StringBuilder lpFilename, int nSize);

		/// <summary>
		/// Retrieves a module handle for the specified module. The module must have been loaded using LoadLibrary.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpModuleName">Pointer to a null-terminated string that contains the name of the module 
		/// (either a .dll or .exe file)</param>
		/// <returns>If the function succeeds, the return value is a handle to the specified module. If the 
		/// function fails, the return value is NULL.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		/// <summary>
		/// Maps a loadable module into the address space of the calling process. This function only works 
		/// with dynamic-link libraries (DLLs).
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that contains the full path name 
		/// (using the .\Windows for example) of the module to be loaded</param>
		/// <returns>If the function succeeds, the return value is a handle to the module. If the function fails, 
		/// the return value is NULL.</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern IntPtr LoadLibrary(string lpFileName);
	}
}
