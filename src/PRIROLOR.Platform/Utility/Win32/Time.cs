using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public partial class Time
	{
		#region Constants
		/// <summary>
		/// Return values of GetTimeZoneInformation. TIME_ZONE_ID_INVALID (-1) means the call
		/// failed.
		/// </summary>
		public const int TIME_ZONE_ID_INVALID = -1;
		public const int TIME_ZONE_ID_UNKNOWN = 0;
		public const int TIME_ZONE_ID_STANDARD = 1;
		public const int TIME_ZONE_ID_DAYLIGHT = 2;
		#endregion

		#region Structures

		/// <summary>
		/// Field order is the native layout and is passed as one block by ref/out. The names are
		/// 32-char inline buffers: cStandardName (2 bytes) + 2 fill bytes + 4+8+16+32 = 64 bytes =
		/// 32 chars.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct TIME_ZONE_INFORMATION
		{
			public int Bias;
			// WARNING: Don't change the ordering of public and internal.  There's a dependency for the fill structures / size of the library.
			public char cStandardName;
			// store the first extra byte *before* the fillStruct1 in order to help the CLR construct the correct buffer for the API function
			internal byte fillByte1;
			internal byte fillByte2;
			
			internal General.Fill4Bytes fillStruct1;
			internal General.Fill8Bytes fillStruct2;
			internal General.Fill16Bytes fillStruct3;
			internal General.Fill32Bytes fillStruct4;
			
			/// <summary>
			/// Reads until the first zero char in the inline buffer; the setter always writes one.
			/// </summary>
			public unsafe string StandardName
			{
				get
				{
					fixed (char *name = &cStandardName)
					{
						return new string(name);
					}
				}
				set
				{
					// null clears the name by writing the terminator into the first char.
					if (value == null)
					{
						cStandardName = (char)0;
						return;
					}
					// 31 characters at most, so the terminator still fits in the 32-char buffer.
					if (value.Length >= 32)
						throw new ArgumentException(String.Format("TIME_ZONE_INFORMATION.StandardName - name '{0}' too long (maximum length is 31 characters)", value));
					// fixed is required because the struct may live in a movable heap object. The
					// copy runs on into the fill fields, relying on them directly following
					// cStandardName.
					fixed (char *priorToFix = &cStandardName)
					{
						Marshal.Copy(value.ToCharArray(), 0, (IntPtr)priorToFix, value.Length);
						// For a 31-char name this lands on the 32nd char, the last slot of the
						// buffer.
						priorToFix[value.Length] = (char)0;
					}
				}
			}

			public SYSTEMTIME StandardDate;
			public int StandardBias;
			/// <summary>
			/// Same 64-byte inline buffer as the standard name, built from the same fill sizes in
			/// the same order.
			/// </summary>
			public char cDaylightName;
			// store the first extra byte *before* the fillStruct5 in order to help the CLR construct the correct buffer for the API function
			internal byte fillByte3;
			internal byte fillByte4;

			internal General.Fill4Bytes fillStruct5;
			internal General.Fill8Bytes fillStruct6;
			internal General.Fill16Bytes fillStruct7;
			internal General.Fill32Bytes fillStruct8;
			
			public unsafe string DaylightName
			{
				get
				{
					fixed (char *name = &cDaylightName)
					{
						return new string(name);
					}
				}
				set
				{
					if (value == null)
					{
						cDaylightName = (char)0;
						return;
					}
					if (value.Length >= 32)
						throw new ArgumentException(String.Format("TIME_ZONE_INFORMATION.DaylightName - name '{0}' too long (maximum length is 31 characters)", value));
					// Same copy-into-fill scheme as StandardName; it depends on the fill fields
					// directly following cDaylightName.
					fixed (char *priorToFix = &cDaylightName)
					{
						Marshal.Copy(value.ToCharArray(), 0, (IntPtr)priorToFix, value.Length);
						priorToFix[value.Length] = (char)0;
					}
				}
			}

			public SYSTEMTIME DaylightDate;
			public int DaylightBias;
		}

		public partial struct FILETIME
		{
			/// <summary>
			/// Low half first, matching the native layout. The convenience methods cast it to and
			/// from a 64-bit count of 100-ns ticks.
			/// </summary>
			public int dwLowDateTime;
			public int dwHighDateTime;
		}

		/// <summary>
		/// Eight shorts, 16 bytes.
		/// </summary>
		public struct SYSTEMTIME
		{
			public short wYear;
			public short wMonth;
			public short wDayOfWeek;
			public short wDay;
			public short wHour;
			public short wMinute;
			public short wSecond;
			public short wMilliseconds;
		}

		/// <summary>
		/// Biases come before the dates here, unlike TIME_ZONE_INFORMATION, so the two structs
		/// cannot be swapped for one another.
		/// </summary>
		public struct TIME_ZONE_INFORMATION_REGISTRY
		{
			public int Bias;
			public int StandardBias;
			public int DaylightBias;
			public SYSTEMTIME StandardDate;
			public SYSTEMTIME DaylightDate;
		}
		#endregion

		private Time()
		{
		}

		#region Functions
		// These functions are documented in the Windows CE Platform Builder documentation located in C:\Program Files\Windows CE Tools\wce420\SMDK\Doc\ConversionFilesDoc\

		/// <summary>converts a file time to a local time</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int FileTimeToLocalFileTime (ref FILETIME lpFileTime, out FILETIME lpLocalFileTime);

		/// <summary>converts a file  time to a system time format</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int FileTimeToSystemTime (ref FILETIME lpFileTime, out SYSTEMTIME lpSystemTime);
		
		/// <summary>retrieve the date and time that a file was created, last accessed, and last modified</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int GetFileTime (IntPtr hFile, ref FILETIME lpCreationTime, ref FILETIME lpLastAccessTime, ref FILETIME lpLastWriteTime);
		
		/// <summary>retrieves the current local date and time</summary>
		[DllImport("CoreDll.dll")]
		public extern static void GetLocalTime (out SYSTEMTIME lpSystemTime);

		/// <summary>retrieves the current system time in Universal Coordinated Time (UTC) format</summary>
		[DllImport("CoreDll.dll")]
		public extern static void GetSystemTime (out SYSTEMTIME lpSystemTime);

		/// <summary>retrieves the current time zone settings</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int GetTimeZoneInformation (out TIME_ZONE_INFORMATION lpTimeZoneInformation);

		/// <summary>converts a local file time to a file time based on UTC</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int LocalFileTimeToFileTime (ref FILETIME lpLocalFileTime, out FILETIME lpFileTime);
		
		/// <summary>retrieves the current value of the performance counter, which is a high resolution (&lt; 1us) time stamp that can be used for time-interval measurements</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int QueryPerformanceCounter (ref long lpPerformanceCount);
		
		/// <summary>retrieves the frequency of the performance counter. The frequency of the performance counter is fixed at system boot and is the same for all processors. A change in processor core frequency does not affect the performance counter's frequency. </summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int QueryPerformanceFrequency (ref long lpFrequency);

		/// <summary>adjusts the time to indicate a daylight-saving time definition</summary>
		[DllImport("CoreDll.dll")]
		public extern static void SetDaylightTime (int dst);

		/// <summary>sets the date and time that a file was created, last accessed, or last modified</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int SetFileTime (IntPtr hFile, [In] ref FILETIME lpCreationTime, [In] ref FILETIME lpLastAccessTime, [In] ref FILETIME lpLastWriteTime);
		/// <summary>
		/// Pointer form so a caller can pass null for any time that should stay unchanged; the ref
		/// overload always sets all three.
		/// </summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		internal unsafe extern static int SetFileTime (IntPtr hFile, FILETIME *lpCreationTime, FILETIME *lpLastAccessTime, FILETIME *lpLastWriteTime);
		
		/// <summary>sets the current local time</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int SetLocalTime (ref SYSTEMTIME lpSystemTime);

		/// <summary>sets the current system time and date based on UTC</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int SetSystemTime (ref SYSTEMTIME lpSystemTime);
		
		/// <summary>sets the current time zone settings</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int SetTimeZoneInformation (ref TIME_ZONE_INFORMATION lpTimeZoneInformation);

		/// <summary>converts a system time to a file time based on UTC</summary>
		[DllImport("CoreDll.dll", SetLastError = true)]
		public extern static int SystemTimeToFileTime (ref SYSTEMTIME lpSystemTime, out FILETIME lpFileTime);
		#endregion

		#region Convenience functions
		/// <summary>
		/// get the current time in the current time zone with millisecond precision
		/// </summary>
		public static DateTime GetLocalDateTime()
		{
			// SystemTimeToFileTime does no zone shift, and FromFileTimeUtc adds none either. The
			// result therefore holds the local clock values with millisecond precision.
			// FromFileTime would shift them a second time.
			SYSTEMTIME time;
			GetLocalTime(out time);
			FILETIME fileTime;
			if (SystemTimeToFileTime(ref time, out fileTime) == 0)
			{
				// Valid only because SystemTimeToFileTime is declared with SetLastError = true. It
				// must be read before any other native call.
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("Could not convert the SYSTEMTIME from 'GetLocalTime' to a FILETIME - errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
			return DateTime.FromFileTimeUtc((long)fileTime);
		}

		public static DateTime GetSystemDateTime()
		{
			// Same path as GetLocalDateTime, but starting from the UTC clock, so the result is
			// UTC.
			SYSTEMTIME time;
			GetSystemTime(out time);
			FILETIME fileTime;
			if (SystemTimeToFileTime(ref time, out fileTime) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("Could not convert the SYSTEMTIME from 'GetSystemTime' to a FILETIME - errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
			return DateTime.FromFileTimeUtc((long)fileTime);
		}

		public static DateTime LocalDateTimeToUtc(DateTime time)
		{
			// ToFileTimeUtc makes the runtime apply no shift of its own; the device's zone rules
			// in LocalFileTimeToFileTime do the whole conversion.
			FILETIME fileTimeInLocalTime = (FILETIME)time.ToFileTimeUtc();
			FILETIME fileTimeInUtc;
			if (LocalFileTimeToFileTime(ref fileTimeInLocalTime, out fileTimeInUtc) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("BKWin32.Time.LocalDateTimeToUtc - Could not use 'LocalFileTimeToFileTime', errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
			return DateTime.FromFileTimeUtc((long)fileTimeInUtc);
		}

		public static void SetLocalDateTime(DateTime time)
		{
			// time holds the wanted local clock values. ToFileTimeUtc and FileTimeToSystemTime
			// pass them through unshifted, and SetLocalTime applies them as local.
			FILETIME fileTime = (FILETIME)time.ToFileTimeUtc();
			SYSTEMTIME systemTime;
			
			if (FileTimeToSystemTime(ref fileTime, out systemTime) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("BKWin32.Time.SetLocalDateTime - Could not convert a FILETIME to a SYSTEMTIME - errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
			if (SetLocalTime(ref systemTime) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("BKWin32.Time.SetLocalDateTime - Could not change the local date time using 'SetLocalTime' - errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
		}

		public static void SetSystemDateTime(DateTime time)
		{
			// time must already be UTC; neither conversion step shifts it before SetSystemTime.
			FILETIME fileTime = (FILETIME)time.ToFileTimeUtc();
			SYSTEMTIME systemTime;
			if (FileTimeToSystemTime(ref fileTime, out systemTime) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("BKWin32.Time.SetSystemDateTime - Could not convert a FILETIME to a SYSTEMTIME - errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}

			if (SetSystemTime(ref systemTime) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("BKWin32.Time.SetSystemDateTime - Could not change the UTC date time using 'SetSystemTime' - errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
		}

		public static DateTime UtcDateTimeToLocal(DateTime time)
		{
			// Mirror of LocalDateTimeToUtc. Only FileTimeToLocalFileTime shifts, so the result
			// holds local clock values.
			FILETIME fileTimeInUtc = (FILETIME)time.ToFileTimeUtc();
			FILETIME fileTimeInLocalTime;
			if (FileTimeToLocalFileTime(ref fileTimeInUtc, out fileTimeInLocalTime) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				throw new InvalidOperationException(String.Format("BKWin32.Time.UtcDateTimeToLocal - Could not use 'FileTimeToLocalFileTime', errorcode: {0}, description: {1}", errorCode, Error.GetFormatMessage(errorCode)));
			}
			return DateTime.FromFileTimeUtc((long)fileTimeInLocalTime);
		}
		#endregion
	}
}
