using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	public class Messages
	{
		#region Constants
		public const int WM_DESTROY = 0x0002;
		public const int WM_SETTEXT = 0x000C;
		public const int WM_GETTEXT = 0x000D;
		public const int WM_GETTEXTLENGTH = 0x000E;
		public const int WM_PAINT = 0x000F;
		public const int WM_CLOSE = 0x0010;
		/// <summary>
		/// Both names have the value 0x001A, so a switch can carry only one of them as a case
		/// label.
		/// </summary>
		public const int WM_WININICHANGE = 0x001A;  // same as WM_SETTINGCHANGE
		public const int WM_SETTINGCHANGE = 0x001A; // same as WM_WININICHANGE
		public const int WM_NCDESTROY = 0x0082;
		/// <summary>
		/// A SendMessage to HWND_BROADCAST waits on every top-level window. SendMessageTimeout with
		/// SMTO_ABORTIFHUNG keeps one hung window from blocking the caller.
		/// </summary>
		public static readonly IntPtr HWND_BROADCAST = new IntPtr (0xffff); // all top level windows
		public static readonly IntPtr HWND_MESSAGE = new IntPtr (-3); // message only windows
		/// <summary>
		/// WM_MOUSEFIRST..WM_MOUSELAST is the filter range for GetMessage and PeekMessage. It
		/// includes the wheel message (0x020A).
		/// </summary>
		public const int WM_MOUSEFIRST = 0x0200;
		public const int WM_MOUSEMOVE = 0x0200;
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_LBUTTONUP = 0x0202;
		public const int WM_LBUTTONDBLCLK = 0x0203;
		public const int WM_RBUTTONDOWN = 0x0204;
		public const int WM_RBUTTONUP = 0x0205;
		public const int WM_RBUTTONDBLCLK = 0x0206;
		public const int WM_MBUTTONDOWN = 0x0207;
		public const int WM_MBUTTONUP = 0x0208;
		public const int WM_MBUTTONDBLCLK = 0x0209;
		public const int WM_MOUSEWHEEL = 0x020A;
		public const int WM_MOUSELAST = 0x020A;  // Added Wheel Mouse support
		public const int WM_CAPTURECHANGED = 0x0215;
		/// <summary>
		/// Same value as General.WM_USER (0x0400). Private message numbers start here.
		/// </summary>
		public const int WM_USER = 1024;
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_KEYUP = 0x0101;
		/// <summary>
		/// Bits in wParam of mouse messages; OR them together and test each bit on its own.
		/// </summary>
		public const int MK_LBUTTON = 0x0001;
		public const int MK_RBUTTON = 0x0002;
		public const int MK_SHIFT = 0x0004;
		public const int MK_CONTROL = 0x0008;
		public const int MK_MBUTTON = 0x0010;
		public const int MK_XBUTTON1 = 0x0020;
		public const int MK_XBUTTON2 = 0x0040;
		/// <summary>
		/// Values for PeekMessage's wRemoveMsg. PM_NOREMOVE leaves the message queued, so a later
		/// GetMessage still returns it.
		/// </summary>
		public const int PM_NOREMOVE = 0x0000;
		public const int PM_REMOVE = 0x0001;
		public const int PM_NOYIELD = 0x0002;
		/// <summary>
		/// fuFlags for SendMessageTimeout; they can be combined with OR.
		/// </summary>
		public const int SMTO_NORMAL = 0x0000;
		public const int SMTO_BLOCK = 0x0001;
		public const int SMTO_ABORTIFHUNG = 0x0002;
		public const int SMTO_NOTIMEOUTIFNOTHUNG = 0x0008;
		public const int MSGQUEUE_NOPRECOMMIT = 0x00000001;  // no precommit when allocating queue
		public const int MSGQUEUE_ALLOW_BROKEN = 0x00000002; // allow queue to break
		#endregion

		#region Structures
		/// <summary>
		/// Handles and parameters are 32-bit ints and the point is split into ptx and pty. That
		/// gives 28 bytes, the native MSG layout on 32-bit CE.
		/// </summary>
		public struct MSG
		{
			public int hwnd;
			public int message;
			public int wParam;
			public int lParam;
			public int time;
			public int ptx;
			public int pty;
		}

		/// <summary>
		/// Set Size to Marshal.SizeOf of this struct (20 bytes, with bool marshalled as a 4-byte
		/// BOOL) before CreateMsgQueue. ReadAccess chooses the read or the write end, so reader and
		/// writer each need their own handle.
		/// </summary>
		public struct MSGQUEUEOPTIONS
		{
			public int Size;
			public int Flags;
			public int MaxMessages;
			public int MaxMessage;
			public bool ReadAccess;
		} 
		#endregion

		private Messages()
		{
		}

		#region Functions

		/// <summary>dispatches a message to a window procedure</summary>
		[DllImport ("CoreDll.dll") ]
		public extern static int DispatchMessage (ref MSG lpMsg);
		/// <summary>retrieves a message from the calling thread's message queue</summary>
		[DllImport ("CoreDll.dll", SetLastError=true)]
		public extern static int GetMessage (ref MSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax);
		/// <summary>dispatches incoming sent messages, checks the thread message queue for a posted message, and retrieves the message (if any exist)</summary>
		[DllImport ("CoreDll.dll") ]
		public extern static int PeekMessage (ref MSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);
		/// <summary>places (posts) a message in the message queue associated with the thread that created the specified window and returns without waiting for the thread to process the message</summary>
		[DllImport ("CoreDll.dll", SetLastError=true) ]
		public extern static int PostMessage (IntPtr hWnd, int Msg,int wParam,int lParam);
		/// <summary>sends the specified message to a window or windows. The SendMessage function calls the window procedure for the specified window and does not return until the window procedure has processed the message</summary>
		[DllImport ("CoreDll.dll") ]
		public extern static int SendMessage (IntPtr hWnd, int Msg,int wParam,int lParam);
		/// <summary>sends the specified message to one or more windows</summary>
		[DllImport ("CoreDll.dll", SetLastError=true) ]
		public extern static int SendMessageTimeout (IntPtr hWnd, int Msg, int wParam,int lParam, int fuFlags, int uTimeout, out int lpdwResult);
		/// <summary>translates virtual key messages into character messages</summary>
		[DllImport ("CoreDll.dll") ]
		public extern static int TranslateMessage (ref MSG lpMsg);
		/// <summary>closes a message queue handle returned from the CreateMsgQueue function</summary>
		[DllImport ("CoreDll.dll", SetLastError=true) ]
		public extern static int CloseMsgQueue (IntPtr hMsgQ);
		/// <summary>createsd a message queue with the specified options. Only one queue may be allocated per process unless you use a secondary process</summary>
		[DllImport ("CoreDll.dll", SetLastError=true) ]
		public extern static IntPtr CreateMsgQueue  (string Name,  ref MSGQUEUEOPTIONS Options);
		/// <summary>retrieves message queue status information from the calling thread's message queue</summary>
		[DllImport ("CoreDll.dll", SetLastError=true) ]
		public extern static bool ReadMsgQueue (IntPtr MsgQ, IntPtr Buffer, int BufferSize, ref int NumberOfBytesRead, int Timeout, ref int Flags);

		#endregion
	}
}
