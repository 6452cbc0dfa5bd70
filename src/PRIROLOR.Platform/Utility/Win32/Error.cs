using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Pr#defines used in #defines.
	/// 
	/// </summary>
	public class Error
	{
		/// <summary>
		/// Holds only static members; the private constructor stops instances being made.
		/// </summary>
		private Error()
		{
		}

		/// <summary>
		/// Win32 error codes, compared with the value read through GetLastError or
		/// Marshal.GetLastWin32Error after a call declared with SetLastError=true.
		/// </summary>
		public const int ERROR_SUCCESS						= 0;
		public const int ERROR_FILE_NOT_FOUND				= 2;
		public const int ERROR_PATH_NOT_FOUND				= 3;
		public const int ERROR_ACCESS_DENIED				= 5;
		public const int ERROR_NOT_ENOUGH_MEMORY			= 8;
		public const int ERROR_INVALID_DATA					= 13;
		public const int ERROR_NO_MORE_FILES				= 18;
		public const int ERROR_NOT_READY					= 21;
		public const int ERROR_WRONG_DISK					= 34;
		public const int ERROR_NOT_SUPPORTED				= 50;
		public const int ERROR_INVALID_PARAMETER			= 87;
		public const int ERROR_DISK_FULL					= 112;
		public const int ERROR_ALREADY_EXISTS				= 183;
		public const int ERROR_MORE_DATA					= 234;
		public const int ERROR_NO_MORE_ITEMS				= 259;
		public const int ERROR_MR_MID_NOT_FOUND				= 317;
		public const int ERROR_TIMEOUT						= 1460;
		public const int ERROR_RESOURCE_NAME_NOT_FOUND		= 1814;
	
		/// <summary>
		/// -1 is the signed form of 0xFFFFFFFF. When the high part of the distance is supplied, a
		/// valid position whose low 32 bits are all ones returns this same value, so the last error
		/// must also be checked.
		/// </summary>
		public const int INVALID_SET_FILE_POINTER			= -1;
	
		/// <summary>
		/// NOERROR, S_OK and ERROR_SUCCESS all equal 0.
		/// </summary>
		public const int NOERROR							= 0;
		public const int S_OK								= 0x00000000;
		/// <summary>
		/// S_FALSE is a success code even though it is not zero, so HRESULTs are tested with &gt;=
		/// 0 rather than == S_OK.
		/// </summary>
		public const int S_FALSE							= 0x00000001;
		/// <summary>
		/// Failure HRESULTs have the top bit set, so the unchecked casts give negative ints and any
		/// value below 0 is a failure.
		/// </summary>
		public const int E_UNEXPECTED						= unchecked((int)0x8000FFFF);
		public const int E_NOTIMPL							= unchecked((int)0x80004001);
		/// <summary>
		/// 0x8007xxxx wraps a Win32 error code in the low word: 0x000E is 14 here, and 0x0057 in
		/// E_INVALIDARG is 87, the same as ERROR_INVALID_PARAMETER above.
		/// </summary>
		public const int E_OUTOFMEMORY						= unchecked((int)0x8007000E);
		public const int E_INVALIDARG						= unchecked((int)0x80070057);
		public const int E_NOINTERFACE						= unchecked((int)0x80004002);
		public const int E_POINTER							= unchecked((int)0x80004003);
		public const int E_HANDLE							= unchecked((int)0x80070006);
		public const int E_ABORT							= unchecked((int)0x80004004);
		public const int E_FAIL								= unchecked((int)0x80004005);

		/// <summary>
		/// With ALLOCATE_BUFFER, lpBuffer is read as the address of a pointer that receives a
		/// buffer the system allocates, and nSize becomes a minimum size rather than a maximum.
		/// </summary>
		public const int FORMAT_MESSAGE_ALLOCATE_BUFFER		= 0x00000100;
		public const int FORMAT_MESSAGE_IGNORE_INSERTS		= 0x00000200;
		public const int FORMAT_MESSAGE_FROM_STRING			= 0x00000400;
		public const int FORMAT_MESSAGE_FROM_HMODULE		= 0x00000800;
		public const int FORMAT_MESSAGE_FROM_SYSTEM			= 0x00001000;
		public const int FORMAT_MESSAGE_ARGUMENT_ARRAY		= 0x00002000;
		/// <summary>
		/// The low byte of dwFlags holds a maximum output line width; this full mask value instead
		/// makes the function ignore ordinary line breaks in the message text.
		/// </summary>
		public const int FORMAT_MESSAGE_MAX_WIDTH_MASK		= 0x000000FF; 

		/// <summary>
		/// Formats a message string. The function requires a message definition as input. The message definition 
		/// can come from a buffer passed into the function. It can come from a message table resource in an already 
		/// loaded module. Or the caller can ask the function to search the system's message table resource(s) for the 
		/// message definition. The function finds the message definition in a message table resource based on a message 
		/// identifier and a language identifier. The function copies the formatted message text to an output buffer, 
		/// processing any embedded insert sequences if requested. 
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="dwFlags">Formatting options, and how to interpret the lpSource parameter</param>
		/// <param name="lpSource">Pointer to a callback function or a buffer that contains the message definition</param>
		/// <param name="dwMessageId">Message identifier for the requested message</param>
		/// <param name="dwLanguageId">Language identifier for the requested message</param>
		/// <param name="lpBuffer">Pointer to a buffer that is allocated to receive the message</param>
		/// <param name="nSize">If the FORMAT_MESSAGE_ALLOCATE_BUFFER flag is not set, this parameter
		/// specifies the maximum number of TCHARs that can be stored in the output buffer</param>
		/// <param name="Arguments">Array of arguments to be inserted into the formatted message</param>
		/// <returns>If the function succeeds, the return value is the number of TCHARs stored in the output buffer</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		public static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId,
			int dwLanguageId, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpBuffer, int nSize,
			IntPtr Arguments);

		/// <summary>
		/// Formats a message string. The function requires a message definition as input. The message definition 
		/// can come from a buffer passed into the function. It can come from a message table resource in an already 
		/// loaded module. Or the caller can ask the function to search the system's message table resource(s) for the 
		/// message definition. The function finds the message definition in a message table resource based on a message 
		/// identifier and a language identifier. The function copies the formatted message text to an output buffer, 
		/// processing any embedded insert sequences if requested. 
		/// 
		/// WinCE API
		/// </summary>
		/// <param name="dwFlags">Formatting options, and how to interpret the lpSource parameter</param>
		/// <param name="lpSource">Pointer to a callback function or a buffer that contains the message definition</param>
		/// <param name="dwMessageId">Message identifier for the requested message</param>
		/// <param name="dwLanguageId">Language identifier for the requested message</param>
		/// <param name="lpBuffer">Pointer to a buffer that is allocated to receive the message</param>
		/// <param name="nSize">If the FORMAT_MESSAGE_ALLOCATE_BUFFER flag is not set, this parameter
		/// specifies the maximum number of TCHARs that can be stored in the output buffer</param>
		/// <param name="Arguments">Array of arguments to be inserted into the formatted message</param>
		/// <returns>If the function succeeds, the return value is the number of TCHARs stored in the output buffer</returns>
		[DllImport("CoreDll.dll", SetLastError=true)]
		[CLSCompliant(false)]
		public static extern unsafe int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId,
			int dwLanguageId, char* lpBuffer, int nSize,
			IntPtr Arguments);

		/// <summary>
		/// Returns the calling thread's last-error code value.
		/// 
		/// WinCE API
		/// </summary>
		/// <returns>The return value is the calling thread's last-error code value</returns>
		[DllImport("CoreDll.dll")]
		public static extern int GetLastError();

		/// <summary>
		/// Returns the system's description of a Win32 error code.
		/// </summary>
		/// <param name="errorCode">Win32 error code, e.g. from GetLastError</param>
		/// <returns>The message text of the error code</returns>
		public static string GetFormatMessage(int errorCode)
		{
			return new System.ComponentModel.Win32Exception(errorCode).Message;
		}
	}
}
