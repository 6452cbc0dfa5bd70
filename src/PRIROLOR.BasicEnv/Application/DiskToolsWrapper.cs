/*
 * Wraps the native DiskTools.dll storage routines for managed callers, writing a "+" line before
 * and a "-" line after each wrapped call to the kernel debug output. Format, ScanFat and Dismount
 * call SetInsertRemoveEvent with false before the native call, while Mount calls it with true
 * after mounting. Construction opens a write handle to the named storage-events message queue and
 * fills the cached SD, SD top, SD bottom, CF and USB device names. The queue handle and name
 * buffers are static, so every instance shares them.
 */
using System;
using System.Text;
using PRIROLOR.Platform.Utility.Win32;
using System.Runtime.InteropServices;
using PRIROLOR.BasicEnv.Hardware;
namespace PRIROLOR.BasicEnv.Application
{
	public partial class DiskToolsWrapper
	{
		/// <summary>
		/// Offset between a real insert or remove code and its simulated twin, and also the unit
		/// used to place the SD and USB code blocks.
		/// </summary>
		private const int SIMULATED = 256;
		/// <summary>
		/// Codes fall into blocks: CF at 0x1000 (4096), SD at 256*32 = 8192 and USB at 256*48 =
		/// 12288. Within the SD block, remove is +1, top and bottom insert are +2 and +3, and top
		/// and bottom remove are +4 and +5. Each simulated code adds 256, so
		/// SIMULATED_SD_INSERT_MESSAGE is 8192+256 = 8448.
		/// </summary>
		public enum InsertRemoveMessage
		{
			CF_INSERT_MESSAGE = 0x1000,
			CF_REMOVE_MESSAGE = CF_INSERT_MESSAGE + 1,
			SD_INSERT_MESSAGE = SIMULATED * 32,
			SD_INSERT_TOP_MESSAGE = SD_INSERT_MESSAGE + 2,
			SD_INSERT_BOTTOM_MESSAGE = SD_INSERT_MESSAGE + 3,
			SD_REMOVE_MESSAGE = SD_INSERT_MESSAGE + 1,
			SD_REMOVE_TOP_MESSAGE = SD_INSERT_MESSAGE + 4,
			SD_REMOVE_BOTTOM_MESSAGE = SD_INSERT_MESSAGE + 5,
			USB_INSERT_MESSAGE = SIMULATED * 48,
			USB_REMOVE_MESSAGE = USB_INSERT_MESSAGE + 1,
			SIMULATED_SD_INSERT_MESSAGE = SD_INSERT_MESSAGE + SIMULATED,
			SIMULATED_SD_INSERT_TOP_MESSAGE = SD_INSERT_TOP_MESSAGE + SIMULATED,
			SIMULATED_SD_INSERT_BOTTOM_MESSAGE = SD_INSERT_BOTTOM_MESSAGE + SIMULATED,
			SIMULATED_SD_REMOVE_MESSAGE = SD_REMOVE_MESSAGE + SIMULATED,
			SIMULATED_SD_REMOVE_TOP_MESSAGE = SD_REMOVE_TOP_MESSAGE + SIMULATED,
			SIMULATED_SD_REMOVE_BOTTOM_MESSAGE = SD_REMOVE_BOTTOM_MESSAGE + SIMULATED,
		}
		//DiskTools functions with return values
		[DllImport("DiskTools.dll", EntryPoint = "FormatStorageDevice", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int DLLFormatStorageDevice(string name, out int notSupported);
		
		[DllImport("DiskTools.dll", EntryPoint = "ResetStorageDevice", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int DLLResetStorageDevice(string name, out int needsManualRemoveInsert);

        [DllImport("DiskTools.dll", EntryPoint = "WaitForStorageDevice", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int DLLWaitForStorageDevice(string name, int seconds);
		
		[DllImport("DiskTools.dll", EntryPoint = "Format", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int DLLFormat(string name);

		[DllImport("DiskTools.dll", EntryPoint = "ScanFat", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int DLLScanFat(string name, int FatToUse);
		
		[DllImport("DiskTools.dll", EntryPoint = "DiskExists", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int DiskExists(string name);
		
		[DllImport("DiskTools.dll", EntryPoint = "DiskExistsForPath", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int DiskExistsForPath(string name);
		
		/// <summary>
		/// Takes and returns only an int, so no CharSet is needed;
		/// GetProgressAndSimulateUserActivity wraps it for polling.
		/// </summary>
		[DllImport("DiskTools.dll", EntryPoint = "GetProgress", SetLastError = true)]
		public static extern int GetProgress();

        /// <summary>
        /// Fills the caller's StringBuilder; length should not exceed the builder's capacity.
        /// </summary>
        [DllImport("DiskTools.dll", EntryPoint = "GetCompletionMessage", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetCompletionMessage(StringBuilder str, int length);
		
		[DllImport("DiskTools.dll", EntryPoint = "GetSdName", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetSdName(StringBuilder str, int length);

		[DllImport("DiskTools.dll", EntryPoint = "GetSdTopName", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetSdTopName(StringBuilder str, int length);

		[DllImport("DiskTools.dll", EntryPoint = "GetSdBottomName", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetSdBottomName(StringBuilder str, int length);
		
		[DllImport("DiskTools.dll", EntryPoint = "GetCfName", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetCfName(StringBuilder str, int length);

        [DllImport("DiskTools.dll", EntryPoint = "GetUsbDiskName", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetUsbDiskName(StringBuilder str, int length);

		[DllImport("DiskTools.dll", EntryPoint = "GetInternalFlashDiskName", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetInternalFlashDiskName(StringBuilder str, int length);
		
		[DllImport("DiskTools.dll", EntryPoint = "GetSectorsPerCluster", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetSectorsPerCluster(string logicName, out int sectorsPerCluster);
		
		[DllImport("DiskTools.dll", EntryPoint = "GetFatVersion", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetFatVersion(string logicName, out int fatVersion) ;
		
		[DllImport("DiskTools.dll", EntryPoint = "CheckDiskFormat", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int CheckDiskFormat(string name, out int formatOk);
		
				//DiskTools functions with return values
		[DllImport("DiskTools.dll", EntryPoint = "Dismount", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int DLLDismount(string name);
		
		[DllImport("DiskTools.dll", EntryPoint = "Mount", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int DLLMount(string name);
		
		/// <summary>
		/// Every new instance creates the queue again and overwrites the shared handle and name
		/// buffers.
		/// </summary>
		public DiskToolsWrapper()
		{
			InitEventsAndNames();
		}
		/// <summary>
		/// The flag from the native call is handed back unchanged through the out parameter.
		/// </summary>
		public static int FormatStorageDevice(string name, out int notSupported)
		{
			Log("FormatStorageDevice(" + name + ")+");
			int res = DLLFormatStorageDevice(name, out notSupported);
			Log("FormatStorageDevice(" + name + ")-");
			return res;
		}
		/// <summary>
		/// The out flag comes straight from the native reset; the wrapper adds only logging.
		/// </summary>
		public static int ResetStorageDevice(string name, out int needsManualRemoveInsert)
		{
			Log("ResetStorageDevice(" + name + ")+");
			int res = DLLResetStorageDevice(name, out needsManualRemoveInsert);
			Log("ResetStorageDevice(" + name + ")-");
			return res;
		}

        /// <summary>
        /// seconds is passed through unchanged as the native wait limit.
        /// </summary>
        public static int WaitForStorageDevice(string name, int seconds)
        {
            Log("WaitForStorageDevice(" + name + ")+");
            int res = DLLWaitForStorageDevice(name, seconds);
            Log("WaitForStorageDevice(" + name + ")-");
            return res;
        }
		/// <summary>
		/// The false insert/remove setting is applied before the native format starts.
		/// </summary>
		public static int Format(string name)
		{
			Log("Format(" + name + ")+");
			SetInsertRemoveEvent(name, false);
			int res = DLLFormat(name);
			Log("Format(" + name + ")-");
			return res;
		}
		

		/// <summary>
		/// FatToUse is forwarded as given and also logged, so the debug output shows which value
		/// was requested.
		/// </summary>
		public static int ScanFat(string name, int FatToUse)
		{
			int res;
			Log("ScanFat(" + name + "," + FatToUse.ToString() + ")+");
			SetInsertRemoveEvent(name, false);
			res = DLLScanFat(name, FatToUse);

			Log("ScanFat(" + name + "," + FatToUse.ToString() + ")-");
			return res;
		}

		/// <summary>
		/// Reports user activity to BKPowerManager on every call, then returns the native progress
		/// value, so a caller polling during a long format or scan signals activity on each poll.
		/// </summary>
		public static int GetProgressAndSimulateUserActivity()
		{
			BKPowerManager.SimulateUserActivity();
			return GetProgress();
		}
		/// <summary>
		/// As with Format and ScanFat, the false setting is applied before the native dismount.
		/// </summary>
		public static int Dismount(string name)
		{
			Log("Dismount(" + name + ")+");
			SetInsertRemoveEvent(name, false);
			int res = DLLDismount(name);
			Log("Dismount(" + name + ")-");
			return res;
		}
		
		/// <summary>
		/// Unlike Dismount, the true setting is applied only after the native mount returns,
		/// whatever its result.
		/// </summary>
		public static int Mount(string name)
		{
			Log("Mount(" + name + ")+");
			int res = DLLMount(name);
			SetInsertRemoveEvent(name, true);
			Log("Mount(" + name + ")-");
			return res;
		}
		
		/// <summary>
		/// Public and not readonly, so changing it before construction changes which queue
		/// InitEventsAndNames creates.
		/// </summary>
		public static string STORAGE_DEVICE_MSG_QUEUE = "STORAGE_DEVICE_EVENTS";
		static bool firstTime = true;
		static IntPtr hMsgQueue = IntPtr.Zero;
		/// <summary>
		/// Capacity of each name buffer and the length handed to the native name getters.
		/// </summary>
		const int maxDeviceNameLength = 20;
		static StringBuilder sdName = new StringBuilder(maxDeviceNameLength);
		static StringBuilder sdTopName = new StringBuilder(maxDeviceNameLength);
		static StringBuilder sdBottomName = new StringBuilder(maxDeviceNameLength);		
		static StringBuilder cfName = new StringBuilder(maxDeviceNameLength);
		static StringBuilder usbDeviceName = new StringBuilder(maxDeviceNameLength);

		private static void InitEventsAndNames()
		{
			// The options structure needs its own marshalled size in Size before CreateMsgQueue is
			// called.
			Messages.MSGQUEUEOPTIONS mops = new Messages.MSGQUEUEOPTIONS();
			mops.Size = Marshal.SizeOf(mops.GetType());
			mops.Flags = 2;
			mops.MaxMessages = 64;
			// The queue holds up to 64 messages of at most 4 bytes each. ReadAccess false opens
			// the writing end.
			mops.MaxMessage = 4;
			mops.ReadAccess = false;
			// A zero handle means creation failed. The failure is only logged, and name lookup
			// still goes ahead.
			hMsgQueue = Messages.CreateMsgQueue(STORAGE_DEVICE_MSG_QUEUE, ref mops);
			if (IntPtr.Zero != hMsgQueue)
			{
				Log("DiskToolsWrapper() Sucessfully initialised handles for Events");
			}
			else
			{
				Log("DiskToolsWrapper() Failed to initialise handles for Events");
			}
			firstTime = false;
			
			// Return codes of the name getters are ignored, so a failed lookup leaves its buffer
			// as it was and logs that value.
			GetSdName(sdName, maxDeviceNameLength);
			Log("sdName=" +  sdName.ToString());
			
			GetSdTopName(sdTopName, maxDeviceNameLength);
			Log("sdName=" + sdTopName.ToString());
			
			GetSdBottomName(sdBottomName, maxDeviceNameLength);
			Log("sdName=" + sdBottomName.ToString());
			
			GetCfName(cfName, maxDeviceNameLength);
			Log("cfName=" + cfName.ToString());
			
			GetUsbDiskName(usbDeviceName, maxDeviceNameLength);			
			Log("usbDeviceName=" + usbDeviceName.ToString());
		}
		
		/// <summary>
		/// Appends CRLF because NKDbgPrintfW does not add a line break.
		/// </summary>
		static void Log(string s)
		{
			Kernel.NKDbgPrintfW(s + "\r\n");
		}
	}	
}
