/*
 * Standard and generic access-right masks plus the SECURITY_ATTRIBUTES layout, which the registry
 * wrappers pass by reference to RegCreateKeyEx.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class Security
	{
		public const int DELETE = 0x00010000;
		public const int READ_CONTROL = 0x00020000;
		public const int WRITE_DAC = 0x00040000;
		public const int WRITE_OWNER = 0x00080000;
		public const int SYNCHRONIZE = 0x00100000;

		/// <summary>
		/// Equals DELETE | READ_CONTROL | WRITE_DAC | WRITE_OWNER, which is 0x10000 + 0x20000 +
		/// 0x40000 + 0x80000 = 0xF0000; STANDARD_RIGHTS_ALL adds SYNCHRONIZE to give 0x1F0000.
		/// </summary>
		public const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;

		public const int STANDARD_RIGHTS_READ = 0x00020000;
		public const int STANDARD_RIGHTS_WRITE = 0x00020000;
		public const int STANDARD_RIGHTS_EXECUTE = 0x00020000;

		public const int STANDARD_RIGHTS_ALL = 0x001F0000;

		public const int SPECIFIC_RIGHTS_ALL = 0x0000FFFF;

		public const int ACCESS_SYSTEM_SECURITY = 0x01000000;

		public const int MAXIMUM_ALLOWED = 0x02000000;

		public const int GENERIC_READ = unchecked((int)0x80000000);
		public const int GENERIC_WRITE = 0x40000000;
		public const int GENERIC_EXECUTE = 0x20000000;
		public const int GENERIC_ALL = 0x10000000;

		private Security()
		{
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SECURITY_ATTRIBUTES
		{
			/// <summary>
			/// nLength must hold the struct's own size, and the pointer field makes that size
			/// depend on the process word size.
			/// </summary>
			public int nLength;
			
			[CLSCompliant(false)]
			public unsafe byte * lpSecurityDescriptor;
			
			public int bInheritHandle;
		}
	}
}
