/*
 * Wraps the Windows CE registry API from coredll.dll in a disposable RegKey that owns one raw key
 * handle in hKey. Callers open or create a key relative to a parent RegKey, often one of the
 * static root keys, and then read, write, delete or enumerate through that handle before calling
 * Close or Dispose. Every method returns the native status code unchanged, with 0 meaning success,
 * and a failed registry call does not throw. OpenSub walks a slash-separated path one segment at a
 * time, opening each level relative to the one before.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PDA_Test.Registry
{
   /// <summary>
   /// Holds at most one handle at a time, with zero meaning none; Close, Dispose and the finalizer
   /// all release it the same way.
   /// </summary>
   public class RegKey : IDisposable
   {
		const int REG_OPTION_NON_VOLATILE = 0x00000000;
		const int ERROR_SUCCESS = 0x0;

		/// <summary>
		/// These wrap the predefined root handles so they can be passed as the parent to Open,
		/// Create or OpenSub.
		/// </summary>
		public static RegKey _HKEY_LOCAL_MACHINE = new RegKey(RootKey.HKEY_LOCAL_MACHINE);
		public static RegKey _HKEY_CURRENT_USER = new RegKey(RootKey.HKEY_CURRENT_USER);
		public static RegKey _HKEY_CLASSES_ROOT = new RegKey(RootKey.HKEY_CLASSES_ROOT);
		public static RegKey _HKEY_USERS = new RegKey(RootKey.HKEY_USERS);

		public enum KeyType : int 
		{ 
			REG_SZ = 1, 
			REG_EXPAND_SZ = 2, 
			REG_BINARY = 3, 
			REG_DWORD = 4 
		};

		public enum KeyDisposition : int
		{
			REG_CREATED_NEW_KEY = 0x00000001,
			REG_OPENED_EXISTING_KEY = 0x00000002 
		};

		/// <summary>
		/// Predefined root handle values, which the protected constructor casts straight into hKey.
		/// </summary>
		public enum RootKey : uint
		{
			HKEY_CLASSES_ROOT = 0x80000000,
			HKEY_CURRENT_USER = 0x80000001,
			HKEY_LOCAL_MACHINE = 0x80000002,
			HKEY_USERS = 0x80000003,
		};

		#region WinCE Declarations
		[DllImport("coredll.dll", EntryPoint="RegOpenKeyEx", SetLastError=true)]
		internal static extern int RegOpenKeyExCE(
			uint hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);

		[DllImport("coredll", EntryPoint="RegCreateKeyEx", SetLastError=true)]
		internal static extern int RegCreateKeyExCE(
			uint hKey, string lpSubKey, int lpReserved, string lpClass, int dwOptions, int samDesired, ref int lpSecurityAttributes, ref uint phkResult, out KeyDisposition lpdwDisposition);

		[DllImport("coredll.dll", EntryPoint="RegEnumKeyEx", SetLastError=true)]
		internal static extern int RegEnumKeyExCE(uint hKey, int iIndex, byte[] sKeyName, ref int iKeyNameLen, int iReservedZero, byte[] sClassName, ref int iClassNameLen, int iFiletimeZero);

		[DllImport("coredll.dll", EntryPoint="RegEnumValue", SetLastError=true)]
		internal static extern int RegEnumValueCE(uint hKey, int iIndex, byte[] sValueName, ref int iValueNameLen, int iReservedZero, ref KeyType iType, byte[] byData, ref int iDataLen);

		[DllImport("coredll.dll", EntryPoint="RegQueryInfoKey", SetLastError=true)]
		internal static extern int RegQueryInfoKeyCE(uint hKey, char[] lpClass, ref int lpcbClass, int reservedZero, out int cSubkey, out int iMaxSubkeyLen, out int lpcbMaxSubkeyClassLen, out int cValueNames, out int iMaxValueNameLen, out int iMaxValueLen, int securityDescriptorZero, int lastWriteTimeZero);

		[DllImport("coredll.dll", EntryPoint="RegQueryValueEx", SetLastError=true)]
		internal static extern int RegQueryValueExCE(uint hKey, string lpValueName, int lpReserved, ref KeyType lpType, byte[] lpData, ref int lpcbData);

		[DllImport("coredll.dll", EntryPoint="RegSetValueExW", SetLastError=true)]
		internal static extern int RegSetValueExCE(uint hKey, string lpValueName, int lpReserved, KeyType lpType, byte[] lpData, int lpcbData);

		[DllImport("coredll.dll", EntryPoint="RegCloseKey", SetLastError=true)]
		internal static extern int RegCloseKeyCE( uint hKey);

		[DllImport("coredll.dll", EntryPoint="RegDeleteKey", SetLastError=true)]
		internal static extern int RegDeleteKeyCE(uint hKey, string keyName);

		[DllImport("coredll.dll", EntryPoint="RegDeleteValue", SetLastError=true)]
		internal static extern int RegDeleteValueCE(uint hKey, string valueName);

		[DllImport("coredll.dll", EntryPoint="RegFlushKey")]
		internal static extern int RegFlushKeyCE(uint hKey);
		#endregion
		/// <summary>
		/// Zero means no key is held, and Close skips the native close in that case.
		/// </summary>
		protected uint hKey = 0;

		public RegKey( )
		{
		}

		protected RegKey(RootKey key)
		{
			hKey = (uint)key;
		}

		/// <summary>
		/// Releases the handle if the object is collected without Close or Dispose having been
		/// called.
		/// </summary>
		~RegKey()
		{
			Close();
		}

		public uint HKEY
		{
			get 
			{
				return hKey;
			}
			set
			{
				hKey = value;
			}
		}

		/// <summary>
		/// Forgets the handle without closing it, so a later Close, Dispose or finalizer run leaves
		/// it open.
		/// </summary>
		public void Detach()
		{
			hKey = 0;
		}

		/// <summary>
		/// Resetting hKey to zero after closing makes repeated calls harmless.
		/// </summary>
		public void Close()
		{
			if (hKey != 0)
			{
				RegCloseKeyCE(hKey);
				hKey = 0;
			}
		}

		#region create/delete
		/// <summary>
		/// Creates keyName under parent, or opens it if it exists, and reports which of the two
		/// happened through keyDisposition.
		/// </summary>
		public int Create(RegKey parent, string keyName, string keyClass, out KeyDisposition keyDisposition)
		{
			uint hSubKey = 0;
			int pSec = 0;

			int ret = RegCreateKeyExCE(parent.HKEY, keyName, 0, keyClass, 
				REG_OPTION_NON_VOLATILE, 0, ref pSec, ref hSubKey, 
				out keyDisposition);
			// Unlike Open, this stores hSubKey whatever ret is, so callers must check ret before
			// using the handle.
			HKEY = hSubKey;
			return ret;
		}

		public int DeleteSubKey(string subKey)
		{
			return RegDeleteKeyCE(HKEY, subKey);
		}

		public int DeleteValue(string valName)
		{
			return RegDeleteValueCE(HKEY, valName);
		}
		#endregion

		#region open/query
		/// <summary>
		/// Opens an existing subkey one level down; on failure this object's handle is left as it
		/// was.
		/// </summary>
		public int Open(RegKey parent, string keyName)
		{
			uint hSubKey = 0;
			int ret = RegOpenKeyExCE(parent.HKEY, keyName, 0, 0, ref hSubKey);
			if (ret == ERROR_SUCCESS) 
			{
				HKEY = hSubKey;
			}
			return ret;
		}

		/// <summary>
		/// The type passed in is only a starting value, which the native call may overwrite with
		/// the stored type.
		/// </summary>
		public int QueryValue(ref uint val, string valName)
		{
			KeyType type = KeyType.REG_DWORD;
			int cnt = 4;
			byte[] data = new byte[cnt];
			int ret = RegQueryValueExCE(HKEY, valName, 0, ref type, data, ref cnt);
			// The buffer is decoded regardless of ret, so val is only meaningful when ret is 0.
			val = BitConverter.ToUInt32(data , 0);
			return ret;
		}
		/// <summary>
		/// maxCount goes in as the buffer size in bytes and comes back as the number of bytes
		/// written, and that count is then decoded as UTF-16.
		/// </summary>
		public int QueryValue(out string val, string valName, ref int maxCount)
		{
			KeyType type = KeyType.REG_SZ;
			byte[] data = new byte[maxCount];
			int ret = RegQueryValueExCE(HKEY, valName, 0, ref type, data, ref maxCount);
			// Nothing strips a stored terminator, so a terminating null written by the native call
			// stays at the end of val.
			val = Encoding.Unicode.GetString(data, 0, maxCount);
			return ret;
		}
		/// <summary>
		/// val keeps the full requested length even when fewer bytes are written; maxCount tells
		/// how many of them are valid.
		/// </summary>
		public int QueryValue(out byte[] val, string valName, ref int maxCount)
		{
			KeyType type = KeyType.REG_BINARY;
			val = new byte[maxCount];
			return RegQueryValueExCE(HKEY, valName, 0, ref type, val, ref maxCount);
		}
		#endregion

		#region set key value
		/// <summary>
		/// Creates or opens keyName beneath this key and writes keyValue into it as a string named
		/// valueFieldName; if creation fails, the write is skipped and that status is returned.
		/// </summary>
		public int SetKeyValue(string keyName, string keyValue, string valueFieldName)
		{
			RegKey key = new RegKey();
			KeyDisposition dispo;
			int ret = key.Create(this, keyName, null, out dispo);
			if (ret == ERROR_SUCCESS)
			{
				ret = key.SetValue(keyValue, valueFieldName);
			}
			return ret;
		}

		/// <summary>
		/// A null value name targets the key's default value.
		/// </summary>
		public int SetKeyValue(string keyName, string keyValue)
		{
			return SetKeyValue(keyName, keyValue, null);
		}
		#endregion

		#region set values
		/// <summary>
		/// BitConverter produces four bytes in the machine's byte order, so data.Length is always
		/// 4.
		/// </summary>
		public int SetValue(uint val, string valName)
		{
			KeyType type = KeyType.REG_DWORD;
			byte[] data = BitConverter.GetBytes(val);
			return RegSetValueExCE(HKEY, valName, 0, type, data, data.Length);
		}	
		public int SetValue(byte[] val, string valName, int Count)
		{
			KeyType type = KeyType.REG_BINARY;
			return RegSetValueExCE(HKEY, valName, 0, type, val, Count);
		}
		public int SetValue(string val, string valName)
		{
			KeyType type = KeyType.REG_SZ;
			// GetBytes adds no terminating null, so "on" is written as exactly 4 bytes.
			byte[] data = Encoding.Unicode.GetBytes( val );
			return RegSetValueExCE(HKEY, valName, 0, type, data, data.Length);
		}	
		#endregion

		#region enumerators
		/// <summary>
		/// RegQueryInfoKey is asked first for the longest subkey and class name lengths, so one
		/// buffer size fits any index; after any error the outputs stay null.
		/// </summary>
		public int EnumSubkeys(int index, out string keyName, out string keyClass)
		{
			keyName= null;
			keyClass = null;
			int cbClass = 0;
			int isubkeys;
			int imaxsubkeylen;
			int imaxclassnamelen;
			int ivalues;
			int	imaxvaluenamelen;
			int imaxvaluelen;
			// get subkey name and class sizes
			int ret = RegQueryInfoKeyCE(HKEY, null, ref cbClass, 0, out isubkeys, out imaxsubkeylen, out imaxclassnamelen, out ivalues, out imaxvaluenamelen, out imaxvaluelen, 0, 0);
			if(ret != 0)
				return ret;
			// Enumerate subkeys
			imaxsubkeylen++;  // Room for null
			// Lengths are in characters, so one is added for the terminator and the total is
			// scaled to bytes, e.g. a longest name of 9 becomes 10 characters and 20 bytes with
			// two-byte characters.
			byte[] bkeyname = new byte[imaxsubkeylen * Marshal.SystemDefaultCharSize];
			byte[] bclsname = null;
			// A class length of zero is raised to 1 before the terminator is added, so the class
			// buffer always holds at least two characters.
			if(imaxclassnamelen == 0)
				imaxclassnamelen = 1;
			imaxclassnamelen++;
			bclsname = new byte[imaxclassnamelen * Marshal.SystemDefaultCharSize];
			ret = RegEnumKeyExCE(HKEY, index, bkeyname, ref imaxsubkeylen, 0, bclsname, ref imaxclassnamelen, 0);
			if(ret != 0)
				return ret;
			// The length variables were rewritten by RegEnumKeyEx, and the byte count to decode is
			// derived from those new values.
			keyName = Encoding.Unicode.GetString(bkeyname , 0, imaxsubkeylen * Marshal.SystemDefaultCharSize);
			keyClass = Encoding.Unicode.GetString(bclsname, 0, imaxclassnamelen * Marshal.SystemDefaultCharSize);
			return ret;
		}

		public int EnumValues(int index, out string valName, out KeyType valType, out byte[] valData)
		{
			int ivalues = 0;
			int	imaxvaluenamelen = 0;
			int result = 0;
			valType = KeyType.REG_SZ;
			valData = null;
			valName = null;
			int cbClass = 0;

			// get value name and data sizes
			int ret = RegQueryInfoKeyCE(HKEY, null, ref cbClass, 0, out result, out result, out result, out result, out ivalues, out imaxvaluenamelen, 0, 0);
			// By parameter position, ivalues received the longest value name length and
			// imaxvaluenamelen the largest data size; the four earlier outputs all land in result
			// and are discarded.
			if(ret != 0)
				return ret;
			// Enumerate value names
			ivalues++;
			// Room for null
			byte[] bvalname = new byte[ivalues * Marshal.SystemDefaultCharSize];
			// The data buffer is sized to the largest value, so the value at any index fits in it.
			valData = new byte[imaxvaluenamelen];
			valType = 0;
			// On success, ivalues holds the characters copied for the name and imaxvaluenamelen
			// holds the bytes of data.
			ret = RegEnumValueCE(HKEY, index, bvalname, ref ivalues, 0, ref valType, valData, ref imaxvaluenamelen);
			if(ret != 0)
				return ret;
			valName = Encoding.Unicode.GetString(bvalname, 0, ivalues * Marshal.SystemDefaultCharSize);
			return ret;
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Close();
		}
		#endregion

		/// <summary>
		/// Opens a path such as "A/B/C" relative to parent one segment at a time, each step
		/// relative to the handle from the step before, and stops at the first non-zero status.
		/// </summary>
		public int OpenSub(RegKey parent, string keyName)
		{
			uint hSubKey = parent.HKEY;
			int ret = 0;
			int x = -1;
			string div = "";
			// One trailing slash is dropped so the loop does not end on an empty segment.
			if (keyName.LastIndexOf("/") == keyName.Length - 1)
				keyName = keyName.Substring(0, keyName.Length - 1);
			while (keyName != "" && ret == 0)
			{
				if (keyName.IndexOf("/") == 0)
					keyName = keyName.Substring(1);
				x = keyName.IndexOf("/");
				if (x > 0)
				{
					div = keyName.Substring(0, x);
					// Remove keeps the separator at the front of the remainder, e.g. "A/B" leaves
					// "/B", and the next pass strips it before searching again.
					keyName = keyName.Remove(0, x);
				}
				else
				{
					div = keyName;
					keyName = "";
				}
				// hSubKey serves as both the parent and the result, so each successful call moves
				// one level deeper.
				ret = RegOpenKeyExCE(hSubKey, div, 0, 0, ref hSubKey);
			}
			// Stored whatever ret is, so callers must check ret before relying on the handle.
			HKEY = hSubKey;
			return ret;
		}
	}
}
