/*
 * Provides Windows CE system-information interop: version and GetSystemMetrics constants, the
 * OSVERSIONINFO layouts that GetVersionEx fills, and CoreDll imports for the keyboard, the idle
 * timer and disk space. Two managed methods report the fixed \Windows directory without calling
 * the OS. The version structs use General's Fill structs to reserve inline space, so their field
 * order is part of the native layout.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>system functions</summary>
	public class SystemInfo
	{
		public enum OSMajorVersion
		{
			/// <summary>
			/// Several names share a value, so Enum.ToString or a cast from dwMajorVersion cannot
			/// pick out one OS. For example, 4 is Windows95, Windows98, WindowsMe and WindowsNT4,
			/// so pair it with OSMinorVersion and dwPlatformId.
			/// </summary>
			Windows95 = 4,
			Windows98 = 4,
			WindowsMe = 4,
			WindowsNT351 = 3,
			WindowsNT4 = 4,
			Windows2000 = 5,
			WindowsXP = 5,
			WindowsNETServer = 5,
		}

		public enum OSMinorVersion
		{
			/// <summary>
			/// The minor version alone is also ambiguous: Windows95, WindowsNT4 and Windows2000 are
			/// all 0, so version 4.0 still needs dwPlatformId to tell Windows95 from NT4.
			/// </summary>
			Windows95 = 0,
			Windows98 = 10,
			WindowsMe = 90,
			WindowsNT351 = 51,
			WindowsNT4 = 0,
			Windows2000 = 0,
			WindowsXP = 1,
			WindowsNETServer = 1,
		}

		/// <summary>
		/// Fields follow the native order. szCSDVersion is the first character of an inline string,
		/// and the seven fill chars plus the fill structs (8+16+32+64+128 bytes) extend it to 264
		/// bytes before alignment padding. Only that first character is public. GetVersionEx reads
		/// dwOSVersionInfoSize, so set it to Marshal.SizeOf of this type first.
		/// </summary>
		public struct OSVERSIONINFO
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
			public char szCSDVersion;
			internal char fillChar1;
			internal char fillChar2;
			internal char fillChar3;
			internal char fillChar4;
			internal char fillChar5;
			internal char fillChar6;
			internal char fillChar7;
			internal General.Fill8Bytes fillStruct1;
			internal General.Fill16Bytes fillStruct2;
			internal General.Fill32Bytes fillStruct3;
			internal General.Fill64Bytes fillStruct4;
			internal General.Fill128Bytes fillStruct5;
		}

		/// <summary>
		/// Shares OSVERSIONINFO's leading layout, so the padding must stay in place for the
		/// service-pack fields to land after the string. wSuiteMask holds VER_SUITE_ bits and
		/// wProductType holds one VER_NT_ value.
		/// </summary>
		public struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
			public char szCSDVersion;
			internal char fillChar1;
			internal char fillChar2;
			internal char fillChar3;
			internal char fillChar4;
			internal char fillChar5;
			internal char fillChar6;
			internal char fillChar7;
			internal General.Fill8Bytes fillStruct1;
			internal General.Fill16Bytes fillStruct2;
			internal General.Fill32Bytes fillStruct3;
			internal General.Fill64Bytes fillStruct4;
			internal General.Fill128Bytes fillStruct5;
			public short wServicePackMajor;
			public short wServicePackMinor;
			public short wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		public const string WindowsDirectoryName = @"\Windows";
		public const int MAX_COMPUTERNAME_LENGTH = 15;
		public const int VER_PLATFORM_WIN32s = 0;
		public const int VER_PLATFORM_WIN32_WINDOWS = 1;
		public const int VER_PLATFORM_WIN32_NT = 2;
		/// <summary>
		/// HH and CE share the value 3, so a dwPlatformId of 3 matches both names.
		/// </summary>
		public const int VER_PLATFORM_WIN32_HH = 3;
		public const int VER_PLATFORM_WIN32_CE = 3;
		/// <summary>
		/// Suite values are single bits from 1 to 1024, so several can be set in wSuiteMask at
		/// once; test each one with a bitwise AND.
		/// </summary>
		public const int VER_SUITE_SMALLBUSINESS = 1;
		public const int VER_SUITE_ENTERPRISE = 2;
		public const int VER_SUITE_BACKOFFICE = 4;
		public const int VER_SUITE_COMMUNICATIONS = 8;
		public const int VER_SUITE_TERMINAL = 16;
		public const int VER_SUITE_SMALLBUSINESS_RESTRICTED = 32;
		public const int VER_SUITE_EMBEDDEDNT = 64;
		public const int VER_SUITE_DATACENTER = 128;
		public const int VER_SUITE_SINGLEUSERTS = 256;
		public const int VER_SUITE_PERSONAL = 512;
		public const int VER_SUITE_BLADE = 1024;
		public const int VER_NT_WORKSTATION = 1;
		public const int VER_NT_DOMAIN_CONTROLLER = 2;
		public const int VER_NT_SERVER = 3;
		// GetSystemMetrics defines
		public const int SM_CXSCREEN = 0;
		public const int SM_CYSCREEN = 1;
		public const int SM_CXVSCROLL = 2;
		public const int SM_CYHSCROLL = 3;
		public const int SM_CYCAPTION = 4;
		public const int SM_CXBORDER = 5;
		public const int SM_CYBORDER = 6;
		public const int SM_CXDLGFRAME = 7;
		public const int SM_CYDLGFRAME = 8;
		public const int SM_CXICON = 11;
		public const int SM_CYICON = 12;
		public const int SM_CXCURSOR = 13;
		public const int SM_CYCURSOR = 14;
		public const int SM_CYMENU = 15;
		public const int SM_MOUSEPRESENT = 19;
		public const int SM_CYVSCROLL = 20;
		public const int SM_CXHSCROLL = 21;
		public const int SM_DEBUG = 22;
		public const int SM_CXDOUBLECLK = 36;
		public const int SM_CYDOUBLECLK = 37;
		public const int SM_CXICONSPACING = 38;
		public const int SM_CYICONSPACING = 39;
		public const int SM_CXEDGE = 45;
		public const int SM_CYEDGE = 46;
		public const int SM_CXSMICON = 49;
		public const int SM_CYSMICON = 50;
		/// <summary>
		/// These alias SM_CXDLGFRAME and SM_CYDLGFRAME and pass the same indexes, 7 and 8, to
		/// GetSystemMetrics.
		/// </summary>
		public const int SM_CXFIXEDFRAME = 7;
		public const int SM_CYFIXEDFRAME = 8;

		private SystemInfo()
		{
		}

		#region Functions
		// These functions are documented in the Windows CE Platform Builder documentation.

		/// <summary>enables or disables the hardware keyboard</summary>
		[DllImport("CoreDll.dll")]
		public extern static int EnableHardwareKeyboard(int bEnable);

		/// <summary>get a height or width value for the User Interface element</summary>
		[DllImport("CoreDll.dll")]
		public extern static int GetSystemMetrics(int nIndex);

		/// <summary>resets the system idle timer</summary>
		[DllImport("CoreDll.dll")]
		public extern static void SystemIdleTimerReset();
		#endregion

		#region Version Functions
		/// <summary>gets the version of the OS</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int GetVersionEx(ref OSVERSIONINFO lpVersionInformation);

		/// <summary>gets the version of the OS</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int GetVersionEx(ref OSVERSIONINFOEX lpVersionInformation);
		#endregion

		#region Storage Functions

		/// <summary>get the amount if free space on a volume</summary>
		[DllImport("CoreDll.dll")]
		public extern static bool GetDiskFreeSpaceEx (
			string lpDirectoryName,  // directory on the volume
			ref long lpFreeBytesAvailableToCaller,  // Variable for available bytes
			ref long lpTotalNumberOfBytes,  // Variable for total bytes
			ref long lpTotalNumberOfFreeBytes  // Variable for total free bytes
			);

		/// <summary>get the system directory Windows CE specific</summary>
		public static int GetSystemDirectory(
			StringBuilder lpBuffer,  // Address of buffer for system directory
			int uSize)
		{
			// No OS call is made: the result is always WindowsDirectoryName, which is eight
			// characters long. Capacity is checked against 8 + 1 for the terminator. Below 9, the
			// method returns 9, the size needed, as the Win32 call does when the buffer is too
			// small.
			if (lpBuffer.Capacity < WindowsDirectoryName.Length + 1)
			{
				lpBuffer.Insert(0, WindowsDirectoryName, lpBuffer.Capacity);
				return WindowsDirectoryName.Length + 1;
			}
			else
			{
				// Inserting at index 0 prepends, so any text already in lpBuffer stays after the
				// name. With Capacity 16 and an empty buffer, the buffer becomes \Windows and the
				// return is 8, the length without the terminator.
				lpBuffer.Insert(0, WindowsDirectoryName);
				return WindowsDirectoryName.Length;
			}
		}
		/// <summary>
		/// Uses the same checks and gives the same results as GetSystemDirectory; both report the
		/// one WindowsDirectoryName path.
		/// </summary>
		public static int GetWindowsDirectory(
			StringBuilder lpBuffer,  // Address of buffer for Windows directory
			int uSize)
		{
			if (lpBuffer.Capacity < WindowsDirectoryName.Length + 1)
			{
				lpBuffer.Insert(0, WindowsDirectoryName, lpBuffer.Capacity);
				return WindowsDirectoryName.Length + 1;
			}
			else
			{
				lpBuffer.Insert(0, WindowsDirectoryName);
				return WindowsDirectoryName.Length;
			}
		}
		#endregion
	}
}
