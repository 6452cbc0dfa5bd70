using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Summary description for Win32.
	/// </summary>
	public class File
	{
		/// <summary>
		/// Holds only static members, constants and nested types; the private constructor stops
		/// instances being made.
		/// </summary>
		private File()
		{
		}

		/// <summary>
		/// Access rights for dwDesiredAccess of CreateFile; they are bit flags and may be ORed.
		/// </summary>
		public const int FILE_READ_ATTRIBUTES				= 0x00000080;
		public const int FILE_WRITE_ATTRIBUTES				= 0x00000100;

		/// <summary>
		/// The top bit is set, so unchecked keeps it as a negative int. Read and write together
		/// give 0x80000000 | 0x40000000 = 0xC0000000.
		/// </summary>
		public const int GENERIC_READ						= unchecked((int)0x80000000);
		public const int GENERIC_WRITE						= 0x40000000;
		public const int GENERIC_EXECUTE					= 0x20000000;
		public const int GENERIC_ALL						= 0x10000000;
	
		/// <summary>
		/// Share flags for dwShareMode; passing 0 asks for the file to be opened exclusively.
		/// </summary>
		public const int FILE_SHARE_READ					= 0x00000001;
		public const int FILE_SHARE_WRITE					= 0x00000002;
		public const int FILE_SHARE_DELETE					= 0x00000004;
	
		/// <summary>
		/// Creation dispositions are values 1 to 5, not bit flags, so exactly one is passed as
		/// dwCreationDispostion.
		/// </summary>
		public const int CREATE_NEW							= 1;
		public const int CREATE_ALWAYS						= 2;
		public const int OPEN_EXISTING						= 3;
		public const int OPEN_ALWAYS						= 4;
		public const int TRUNCATE_EXISTING					= 5;
	
		/// <summary>
		/// -1 is the signed form of 0xFFFFFFFF. It has every bit set, so a result must be compared
		/// with this before any attribute bit is tested, or every mask test would match.
		/// </summary>
		public const int INVALID_FILE_ATTRIBUTES			= -1;
	
		public const int FILE_ATTRIBUTE_READONLY			= 0x00000001;
		public const int FILE_ATTRIBUTE_HIDDEN				= 0x00000002;
		public const int FILE_ATTRIBUTE_SYSTEM				= 0x00000004;
		public const int FILE_ATTRIBUTE_DIRECTORY			= 0x00000010;
		public const int FILE_ATTRIBUTE_ARCHIVE				= 0x00000020;
		public const int FILE_ATTRIBUTE_INROM				= 0x00000040;
		public const int FILE_ATTRIBUTE_NORMAL				= 0x00000080;
		public const int FILE_ATTRIBUTE_TEMPORARY			= 0x00000100;
		public const int FILE_ATTRIBUTE_SPARSE_FILE			= 0x00000200;
		public const int FILE_ATTRIBUTE_REPARSE_POINT		= 0x00000400;
		public const int FILE_ATTRIBUTE_COMPRESSED			= 0x00000800;
		public const int FILE_ATTRIBUTE_OFFLINE				= 0x00001000;
		/// <summary>
		/// Shares its bit with FILE_ATTRIBUTE_OFFLINE, so a test for one also matches the other.
		/// </summary>
		public const int FILE_ATTRIBUTE_ROMSTATICREF		= FILE_ATTRIBUTE_OFFLINE;
		public const int FILE_ATTRIBUTE_NOT_CONTENT_INDEXED	= 0x00002000;
		/// <summary>
		/// Shares its bit with FILE_ATTRIBUTE_NOT_CONTENT_INDEXED, so a test for one also matches
		/// the other.
		/// </summary>
		public const int FILE_ATTRIBUTE_ROMMODULE			= FILE_ATTRIBUTE_NOT_CONTENT_INDEXED;
		public const int FILE_ATTRIBUTE_ENCRYPTED			= 0x00004000;

		/// <summary>
		/// Starting points for dwMoveMethod of SetFilePointer; these are values, not flags.
		/// </summary>
		public const int FILE_BEGIN							= 0;
		public const int FILE_CURRENT						= 1;
		public const int FILE_END							= 2;

		/// <summary>
		/// Closes an open object handle.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hObject">Open object handle</param>
		/// <returns>If the function succeeds, the return value is TRUE
		/// If the function fails, the return value is FALSE</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Copies an existing file to a new file.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpExistingFileName">Pointer to a null-terminated string that specifies the name of an existing file</param>
		/// <param name="lpNewFileName">Pointer to a null-terminated string that specifies the filename to copy the 
		/// existing file to</param>
		/// <param name="bFailIfExists">If this parameter is TRUE and the new file already exists, the function fails. 
		/// If this parameter is FALSE and the new file already exists, the function overwrites the existing file and 
		/// succeeds</param>
		/// <returns>If the function succeeds, the return value is nonzero
		/// If the function fails, the return value is FALSE</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public static extern int CopyFile(string lpExistingFileName,string lpNewFileName,
			bool bFailIfExists);
		
		/// <summary>
		/// Creates or opens a file or I/O device.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that specifies the name of the 
		/// file or device to be created or opened</param>
		/// <param name="dwDesiredAccess">Specifies the type of access to the file</param>
		/// <param name="dwShareMode">Specifies how the file is to be shared</param>
		/// <param name="lpSecurityAttributes">Reserved for future use</param>
		/// <param name="dwCreationDispostion">Specifies which action to take on files that exist</param>
		/// <param name="dwFlagsAndAttributes">Specifies file attributes and flags for the file</param>
		/// <param name="hTemplateFile">Specifies a handle with GENERIC_READ access to a template file that supplies 
		/// extended attributes for the file</param>
		/// <returns>If the function succeeds, the return value is the open handle of the specified file
		/// If the function fails, the return value is INVALID_HANDLE_VALUE</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public static extern IntPtr CreateFile(string lpFileName,int dwDesiredAccess,
			int dwShareMode,int [] lpSecurityAttributes,int dwCreationDispostion,
			int dwFlagsAndAttributes,IntPtr hTemplateFile);
		
		/// <summary>
		/// Sends a control code directly to a specified device driver, causing the corresponding device to perform 
		/// the corresponding operation.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hDevice">Handle to the device on which the operation is to be performed</param>
		/// <param name="dwIoControlCode">Control code for the operation. This value identifies the specific operation 
		/// to be performed and the type of device on which to perform it</param>
		/// <param name="lpInBuffer">Pointer to the input buffer that contains the data required to perform the operation</param>
		/// <param name="nInBufferSize">Size of the buffer pointed to by lpInBuffer, in bytes</param>
		/// <param name="lpOutBuffer">Pointer to the output buffer that is to receive the data returned by the operation</param>
		/// <param name="nOutBufferSize">Size of the buffer pointed to by lpOutBuffer, in bytes</param>
		/// <param name="lpBytesReturned">Pointer to a 32-bit variable that receives the size, in bytes, of the data stored 
		/// into the output buffer pointed to by lpOutBuffer</param>
		/// <param name="lpOverlapped">Pointer to an OVERLAPPED structure</param>
		/// <returns>If the function succeeds, the return value is nonzero
		/// If the function fails, the return value is zero</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode, IntPtr lpInBuffer, 
			int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, IntPtr lpBytesReturned, IntPtr lpOverlapped);

		/// <summary>
		/// Closes the specified search handle.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hFindFile">Search handle returned by a previous call to the FindFirstFile or 
		/// FindFirstFileEx function</param>
		/// <returns>If the function succeeds, the return value is nonzero.
		/// If the function fails, the return value is zero</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public extern static int FindClose(IntPtr hFindFile);

		/// <summary>
		/// Searches a directory for a file whose name matches a specified filename.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that specifies a valid 
		/// directory or path and file name</param>
		/// <param name="lpFindFileData">WIN32_FIND_DATA structure that receives information about 
		/// the found file or subdirectory</param>
		/// <returns>If the function succeeds, the return value is a search handle used in subsequent 
		/// calls to FindNextFile or FindClose</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public extern static IntPtr FindFirstFile(string lpFileName,ref WIN32_FIND_DATA lpFindFileData);
		
		/// <summary>
		/// Extended search for a file belonging to a specified class of objects, and not just defined by its name.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that specifies a valid directory or path</param>
		/// <param name="fInfoLevelId">Specifies the information level of the returned data</param>
		/// <param name="lpFindFileData">Pointer to a WIN32_FIND_DATA structure that receives information about the file found</param>
		/// <param name="fSearchOp">Specifies the type of filtering</param>
		/// <param name="lpSearchFilter">Pointer to a structure for search criteria</param>
		/// <param name="dwAdditionalFlags">Reserved for future use</param>
		/// <returns>If the function succeeds, the return value is a valid search handle that can be used
		/// in subsequent calls to FindNextFile or FindClose
		/// If the function fails, the return value is zero</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public extern static IntPtr FindFirstFileEx(string lpFileName,FINDEX_INFO_LEVELS fInfoLevelId,
			ref WIN32_FIND_DATA lpFindFileData,FINDEX_SEARCH_OPS fSearchOp,IntPtr lpSearchFilter,
			int dwAdditionalFlags);

		/// <summary>
		/// Continues a file search from a previous call to the FindFirstFile or FindFirstFileEx functions.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hFindFile">Search handle returned by a previous call to the FindFirstFile or 
		/// FindFirstFileEx function</param>
		/// <param name="lpFindFileData">Pointer to the WIN32_FIND_DATA structure that receives information 
		/// about the found file or subdirectory</param>
		/// <returns>SUCESS : nonzero
		/// FAILURE : zero</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int FindNextFile(IntPtr hFindFile, ref WIN32_FIND_DATA lpFindFileData);

		/// <summary>
		/// Retrieves attributes for a specified file or directory.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that specifies the name of a file or directory</param>
		/// <returns>If the function succeeds, the return value contains the attributes of the specified file or directory
		///If the function fails, the return value is INVALID_FILE_ATTRIBUTES</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public extern static int  GetFileAttributes(string lpFileName);

		/// <summary>
		/// Retrieves attributes for a specified file or directory.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that specifies the name of a file or directory</param>
		/// <param name="fInfoLevelId">Specifies the information level of the returned data</param>
		/// <param name="lpFileInformation">Attribute information about the specified directory or file</param>
		/// <returns>SUCCESS : If the function returns nonzero (TRUE), the attributes for the file or directory
		/// are stored in the data structure
		/// FAILURE : FALSE</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public extern static int GetFileAttributesEx(string lpFileName,GET_FILEEX_INFO_LEVELS
			fInfoLevelId,ref WIN32_FILE_ATTRIBUTE_DATA lpFileInformation);
		
		/// <summary>
		/// Retrieves the amount of space that is allocated for database storage and the amount of free space remaining, 
		/// within the specified database store
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpsi">Pointer to a STORE_INFORMATION structure that receives information about the specified store</param>
		/// <returns>SUCCESS : nonzero
		/// FAILURE : FALSE</returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		public extern static bool GetStoreInformation(out STORE_INFORMATION lpsi);

		/// <summary>
		/// Creates a temporary file name
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="pathName">Pointer to a null-terminated string value that points to the directory path that 
		/// will be used by the GetTempFileName function to construct the temporary file name</param>
		/// <param name="prefixString">Pointer to a null-terminated string value that contains a string that will be 
		/// incorporated in the newly created file name. The length of this string cannot be more than MAX_PATH</param>
		/// <param name="unique">A value that, if not zero, will be appended to the temporary file name
		/// If this value is zero, the GetTempFileName function will attempt to create and validate a new extension each 
		/// time it is called, producing a unique file name. This is determined by looking in the ::\Temp directory and 
		/// incrementing the numeric extension from the last file.</param>
		/// <param name="pTempFileName">Pointer to a buffer that receives the temporary file name string</param>
		/// <returns>SUCCESS : nonzero
		/// FAILURE : 0 </returns>
		[DllImport("CoreDll.dll",SetLastError=true)]
		[CLSCompliant(false)]
		public static extern int GetTempFileName(string pathName, string prefixString, 
			int unique, StringBuilder pTempFileName);

		/// <summary>
		/// Moves the file pointer of an open file. The behaviour of this wraps the CE 291 definition
		/// 
		/// Win32 API (See Win32Wrap)
		/// </summary>
		/// <param name="hFile">Open file</param>
		/// <param name="lDistanceToMove">Low-order 32-bits of signed value that specifies the number
		/// of bytes to move the file pointer</param>
		/// <param name="lpDistanceToMoveHigh">Pointer to the high order 32-bits of the signed 64-bit value 
		/// that specifies the number of bytes to move the file pointer. If set to NULL, then only a
		/// 32 bit value should be supplied</param>
		/// <param name="dwMoveMethod">Starting point for the file pointer move</param>
		/// <returns>SUCCESS : If lpDistanceToMoveHigh is NULL, the return value is the low-order 32 bits
		/// of the new file pointer. This is not necessarily this position in 64 bit high/low pair.
		/// If lpDistanceToMoveHigh is not NULL, then wraps the CE 291 definition
		/// FAILURE : INVALID_SET_FILE_POINTER</returns>
		[DllImport("Win32Wrap.dll", EntryPoint="BKSetFilePointer", SetLastError=true)]
		public static extern int SetFilePointer(IntPtr hFile,int lDistanceToMove,IntPtr lpDistanceToMoveHigh,
			int dwMoveMethod);

		/// <summary>
		/// Reads data from a file, starting at the position indicated by the file pointer.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hFile">Open file to read from</param>
		/// <param name="lpBuffer">Buffer that receives the data read from the file</param>
		/// <param name="nNumberOfBytesToRead">Number of bytes to be read</param>
		/// <param name="lpNumberOfBytesRead">How many bytes were read</param>
		/// <param name="lpOverlapped">For overlapped read operations only. NOT SUPPORTED</param>
		/// <returns>SUCCESS : nonzero value
		/// FAILURE : 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern bool ReadFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToRead, 
			out int lpNumberOfBytesRead, IntPtr lpOverlapped);

		/// <summary>
		/// Sets the attributes for a file or directory.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="lpFileName">Pointer to a null-terminated string that specifies the name of the file whose 
		/// attributes are to be set</param>
		/// <param name="dwFileAttributes">File attributes to set for the file</param>
		/// <returns>SUCCESS : nonzero
		/// FAILURE : 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int SetFileAttributes(string lpFileName, int dwFileAttributes);

		/// <summary>
		/// Writes data to a file, starting at the position indicated by the file pointer.
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="hFile">Open file to write to</param>
		/// <param name="lpBuffer">Buffer that contains the data to be written</param>
		/// <param name="nNumberOfBytesToWrite">Number of bytes to be written</param>
		/// <param name="lpNumberOfBytesWritten">How many bytes were written</param>
		/// <param name="lpOverlapped">For overlapped write operations only. NOT SUPPORTED</param>
		/// <returns>SUCCESS : The value nonzero if successful
		/// FAILURE : 0</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite, 
			out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

		/// <summary>
		/// Not Supported on WinCE. Functionality for CreateFileW.
		/// </summary>
		/// <param name="lpszShortPath">Pointer to the path to be converted</param>
		/// <param name="lpszLongPath">Pointer to the buffer to receive the long path name</param>
		/// <returns>SUCCCEED: The return value is the length of the string that called in the buffer pointed
		/// to by lpszLongPath, if the function succeeds
		/// FAILURE: The return value is zero, if the function fails to convert the path</returns>
		public static int GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath)
		{
			// The copy needs at least one character of capacity for each input character. A null
			// argument on either side ends in NullReferenceException here, before any copy.
			if ( lpszLongPath.Capacity < lpszShortPath.Length )
			{
				throw new ArgumentException(String.Format("GetLongPathName - The long path name buffer is too short: {0}, needs: {1} characters",
					lpszLongPath.Capacity, lpszShortPath.Length));
			}
			
			// Clears any earlier content so the buffer ends up holding exactly the input path.
			lpszLongPath.Length = 0;
			// The path is copied as given; no short-to-long resolution takes place.
			lpszLongPath.Append(lpszShortPath);
			// Returns the number of characters now held in the buffer.
			return lpszLongPath.Length;
		}

		/// <summary>
		/// Members take the values 0 and 1 in declaration order, matching the native enumeration;
		/// reordering them changes the value sent to the system. The Max member marks the end of
		/// the range and is not a level to pass.
		/// </summary>
		public enum FINDEX_INFO_LEVELS
		{
			FindExInfoStandard,
			FindExInfoMaxInfoLevel
		}

		/// <summary>
		/// Values 0 to 3 in declaration order are what the system receives, so the order must stay
		/// as it is.
		/// </summary>
		public enum FINDEX_SEARCH_OPS
		{
			FindExSearchNameMatch,
			FindExSearchLimitToDirectories,
			FindExSearchLimitToDevices,
			FindExSearchMaxSearchOp
		}

		/// <summary>
		/// GetFileExInfoStandard (0) is the level that fills WIN32_FILE_ATTRIBUTE_DATA; the Max
		/// member only marks the end of the range.
		/// </summary>
		public enum GET_FILEEX_INFO_LEVELS
		{
			GetFileExInfoStandard,
			GetFileExMaxInfoLevel
		}

		/// <summary>
		/// Filled through an out parameter, so field order and int sizes must match the native
		/// structure. Both sizes are in bytes.
		/// </summary>
		public struct STORE_INFORMATION
		{
			public int dwStoreSize;
			public int dwFreeSize;
		}

		/// <summary>
		/// Field order is the native layout and must not change. The file size is
		/// ((long)nFileSizeHigh &lt;&lt; 32) | (uint)nFileSizeLow; for example, high 1 and low 0x10
		/// give 4294967312 bytes. The low part is cast to uint so that its sign does not spread
		/// into the high bits.
		/// </summary>
		public struct WIN32_FILE_ATTRIBUTE_DATA
		{
			public int dwFileAttributes;
			public Time.FILETIME ftCreationTime;
			public Time.FILETIME ftLastAccessTime;
			public Time.FILETIME ftLastWriteTime;
			public int nFileSizeHigh;
			public int nFileSizeLow;
		}

		/// <summary>
		/// Same leading fields as WIN32_FILE_ATTRIBUTE_DATA, plus dwOID. The native structure holds
		/// the file name inline: 260 UTF-16 characters (520 bytes).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WIN32_FIND_DATA
		{
			public int dwFileAttributes;
			public Time.FILETIME ftCreationTime;
			public Time.FILETIME ftLastAccessTime;
			public Time.FILETIME ftLastWriteTime;
			public int nFileSizeHigh;
			public int nFileSizeLow;
			public int dwOID;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = General.MAX_PATH)]
			public string cFileName;
		}
	}
}
