using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Static registry declarations; functions return 0 on success and an error code otherwise.
	/// </summary>
	public class Registry
	{
		public const int KEY_QUERY_VALUE = 0x0001;
		public const int KEY_SET_VALUE = 0x0002;
		public const int KEY_CREATE_SUB_KEY = 0x0004;
		public const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
		public const int KEY_NOTIFY = 0x0010;
		public const int KEY_CREATE_LINK = 0x0020;
		public const int KEY_WOW64_32KEY = 0x0200;
		public const int KEY_WOW64_64KEY = 0x0100;
		public const int KEY_WOW64_RES = 0x0300;
		//: KEY_READ : ((STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & (~SYNCHRONIZE))
		public const int KEY_READ = 0x20019;
		//: KEY_WRITE : ((STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY) & (~SYNCHRONIZE))
		public const int KEY_WRITE = 0x20006;
		//: KEY_EXECUTE : ((KEY_READ) & (~SYNCHRONIZE))
		public const int KEY_EXECUTE = 0x20019;
		//: KEY_ALL_ACCESS : ((STANDARD_RIGHTS_ALL | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK) & (~SYNCHRONIZE))
		public const int KEY_ALL_ACCESS = 0xf003f;

		public const int REG_OPTION_RESERVED = 0x00000000;   // Parameter is reserved
		public const int REG_OPTION_NON_VOLATILE = 0x00000000;   // Key is preserved when system is rebooted
		public const int REG_OPTION_VOLATILE = 0x00000001;   // Key is not preserved when system is rebooted
		public const int REG_OPTION_CREATE_LINK = 0x00000002;   // Created key is a symbolic link
		public const int REG_OPTION_BACKUP_RESTORE = 0x00000004;   // Open for backup or restore special access rules privilege required
		public const int REG_OPTION_OPEN_LINK = 0x00000008;   // Open symbolic link

		/// <summary>
		/// Evaluates to 0xF, since RESERVED and NON_VOLATILE are both zero.
		/// </summary>
		public const int REG_LEGAL_OPTION =
			(REG_OPTION_RESERVED |
			REG_OPTION_NON_VOLATILE |
			REG_OPTION_VOLATILE |
			REG_OPTION_CREATE_LINK |
			REG_OPTION_BACKUP_RESTORE |
			REG_OPTION_OPEN_LINK);

		public const int REG_CREATED_NEW_KEY = 0x00000001;   // New Registry Key created
		public const int REG_OPENED_EXISTING_KEY = 0x00000002;   // Existing Key opened

		public const int REG_NONE = 0;   // No value type
		public const int REG_SZ = 1;   // Unicode nul terminated string
		public const int REG_EXPAND_SZ = 2;   // Unicode nul terminated string
		// (with environment variable references)
		public const int REG_BINARY = 3;   // Free form binary

		public const int REG_DWORD = 4;   // 32 - bit number
		public const int REG_DWORD_LITTLE_ENDIAN = 4;   // 32 - bit number (same as REG_DWORD)
		public const int REG_DWORD_BIG_ENDIAN = 5;   // 32 - bit number

		public const int REG_LINK = 6;   // Symbolic Link (unicode)
		public const int REG_MULTI_SZ = 7;   // Multiple Unicode strings
		public const int REG_RESOURCE_LIST = 8;   // Resource list in the resource map
		public const int REG_FULL_RESOURCE_DESCRIPTOR = 9;   // Resource list in the hardware description
		public const int REG_RESOURCE_REQUIREMENTS_LIST = 10;

		public const int REG_QWORD = 11;   // 64 - bit number
		public const int REG_QWORD_LITTLE_ENDIAN = 11;   // 64 - bit number (same as REG_QWORD)

		/// <summary>
		/// Predefined root keys; each value is formed from a long through an unchecked int cast so
		/// the 32-bit pattern is kept with its high bit set.
		/// </summary>
		public static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000L));
		public static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001L));
		public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002L));
		public static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003L));
		public static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((int)0x80000004L));
		public static readonly IntPtr HKEY_PERFORMANCE_TEXT = new IntPtr(unchecked((int)0x80000050L));
		public static readonly IntPtr HKEY_PERFORMANCE_NLSTEXT = new IntPtr(unchecked((int)0x80000060L));
		public static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((int)0x80000005L));
		public static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((int)0x80000006L));


		private Registry()
		{
		}

		[DllImport("CoreDll.dll")] public static extern int RegCloseKey(IntPtr hKey);

		/// <summary>
		/// This overload passes an explicit security descriptor; the next one allows null to be
		/// passed through the int[] parameter.
		/// </summary>
		[DllImport("CoreDll.dll")] public static extern int RegCreateKeyEx(IntPtr hKey, string lpSubKey,
			int[] Reserved, string lpClass, int dwOptions, int samDesired,
			ref Security.SECURITY_ATTRIBUTES lpSecurityAttributes,
			ref IntPtr phkResult, ref int lpdwDisposition);

		[DllImport("CoreDll.dll")] public static extern int RegCreateKeyEx(IntPtr hKey, string lpSubKey,
			int[] Reserved, string lpClass, int dwOptions, int samDesired,
			int[] lpSecurityAttributes,
			ref IntPtr phkResult, ref int lpdwDisposition);

		[DllImport("CoreDll.dll")] public static extern int RegDeleteKey(IntPtr hKey, string lpSubKey);

		[DllImport("CoreDll.dll")] public static extern int RegDeleteValue(IntPtr hKey, string lpValueName);

		/// <summary>
		/// lpcName is in and out: pass the capacity of lpName in chars, and receive the length
		/// written without the nul.
		/// </summary>
		[DllImport("CoreDll.dll")] [CLSCompliant(false)]
		public static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, 
			[MarshalAs(UnmanagedType.LPWStr)][CLSCompliant(false)] StringBuilder lpName, ref int lpcName,
			int[] lpReserved, StringBuilder lpClass, ref int lpcClass,
			ref Time.FILETIME lpftLastWriteTime);

		/// <summary>
		/// lpcbData counts bytes, not chars, and is updated to the size written; lpData must point
		/// to at least that many bytes.
		/// </summary>
		[DllImport("CoreDll.dll")] [CLSCompliant(false)]
		public static extern unsafe int RegEnumValue(IntPtr hKey, int dwIndex,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpValueName, ref int lpcValueName,
			int[] lpReserved, ref int lpType, byte * lpData, ref int lpcbData);

		[DllImport("CoreDll.dll")] public static extern int RegFlushKey(IntPtr hKey);

		[DllImport("CoreDll.dll")] public static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, ref IntPtr phkResult);

		[DllImport("CoreDll.dll")] [CLSCompliant(false)]
		public static extern int RegQueryInfoKey(IntPtr hKey, 
			[MarshalAs(UnmanagedType.LPWStr)][CLSCompliant(false)] StringBuilder lpClass, ref int lpcClass,
			IntPtr lpReserved, ref int lpcSubKeys, ref int lpcMaxSubKeyLen,
			ref int lpcMaxClassLen, ref int lpcValues, ref int lpcMaxValueNameLen,
			ref int lpcMaxValueLen, ref int lpcbSecurityDescriptor, ref Time.FILETIME lpftLastWriteTime);

		/// <summary>
		/// With a null lpData, lpcbData receives the size that is needed.
		/// </summary>
		[DllImport("CoreDll.dll")] [CLSCompliant(false)]
		public static extern unsafe int RegQueryValueEx(IntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, byte * lpData, ref int lpcbData);

		/// <summary>
		/// cbData for REG_SZ must count the bytes of the terminating nul as well, for example "ab"
		/// gives 6.
		/// </summary>
		[DllImport("CoreDll.dll")] [CLSCompliant(false)]
		public static extern unsafe int RegSetValueEx(IntPtr hKey, string lpValueName, int[] Reserved, int dwType, byte * lpData, int cbData);
	}
}
