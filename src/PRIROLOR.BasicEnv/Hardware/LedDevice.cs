/*
 * Owns one handle to the LED1: device, opened in the private constructor of the TheLedDevice
 * singleton. SetLed packs a request into SettingsInfo and sends it with DeviceIoControl using
 * LedSettingsId. It also caches a copy under a lock so that GetLedInfo can read it back. The
 * finalizer switches all three LEDs off and closes the handle. IsLedsSupported reports whether the
 * device could be opened.
 */
using System;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility.Win32;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.Hardware
{
	internal sealed class LedDevice
	{
			
		private const string deviceName = "LED1:";
		
		// These are defined as constant in Specifier.h which is not accessible from
		// C#.
		//
		private const int LedSettingsId = 2;
		
		/// <summary>
		/// Initialized with the class, so the constructor and its CreateFile call run once, and all
		/// callers share that one handle.
		/// </summary>
		public static readonly LedDevice TheLedDevice = new LedDevice();
		
		private IntPtr handle;
		
		/// <summary>
		/// The field order and types form the input buffer passed to the driver. C# structs default
		/// to sequential layout, so Marshal.SizeOf gives 28 bytes: one uint plus six ints.
		/// </summary>
		struct SettingsInfo
		{
			public uint LedNum;
			public int OffOnBlink;
			public int TotalCycleTime;
			public int OnTime;
			public int OffTime;
			public int MetaCycleOn;
			public int MetaCycleOff;

			public SettingsInfo(uint ledNum, int offOnBlink, int totalCycleTime,
				int onTime, int offTime, int metaCycleOn, int metaCycleOff)
			{
				this.LedNum = ledNum;
				this.OffOnBlink = offOnBlink;
				this.TotalCycleTime = totalCycleTime;
				this.OnTime = onTime;
				this.OffTime = offTime;
				this.MetaCycleOn = metaCycleOn;
				this.MetaCycleOff = metaCycleOff;
			}
		};
	
		/// <summary>
		/// All fields are zero until the first SetLed call, so GetLedInfo returns zeros before
		/// that.
		/// </summary>
		SettingsInfo currentInfo = new SettingsInfo();

		public bool IsLedsSupported
		{
			get
			{
				// Only the General.INVALID_HANDLE value is treated as unsupported. The finalizer
				// additionally guards against IntPtr.Zero.
				return handle != General.INVALID_HANDLE;
			}
		}
		
		unsafe public void SetLed(LedInstance instance, LedFunction function, 
			int onTime, int offTime, int onMeta, int offMeta)
		{
			// TotalCycleTime is derived as onTime plus offTime; for example, 300000 and 700000
			// give 1000000.
			SettingsInfo info = new SettingsInfo((uint)instance, (int)function,
				onTime + offTime, onTime, offTime, onMeta, offMeta);
			
			// Keep an up-to-date copy for GetLedInfo to fetch.
			//
			lock (this)
			{
				// The lock makes GetLedInfo see either the old settings or the new ones, never a
				// mix. The device call below runs outside the lock.
				currentInfo = info;
			}
		
			// Ignore.
			//
			int bytesReturned = 0;
			
			// Make the call to set LEDs.
			//
			IntPtr pInfo = new IntPtr(&info);
			IntPtr pBytesReturned = new IntPtr(&bytesReturned);
			File.DeviceIoControl(handle, LedSettingsId,
				pInfo, Marshal.SizeOf(info), IntPtr.Zero, 0,
				pBytesReturned, IntPtr.Zero);
		}
		
		public void GetLedInfo(out int ledNum, out int offOnBlink, out int onTime, 
			out int offTime, out int metaCycleOn, out int metaCycleOff)
		{
			lock (this)
			{
				ledNum = (int)currentInfo.LedNum;
				offOnBlink = currentInfo.OffOnBlink;
				// Integer division truncates, so a stored OnTime of 1500 reads back as 1.
				onTime = currentInfo.OnTime / 1000;
				offTime = currentInfo.OffTime / 1000;
				metaCycleOn = currentInfo.MetaCycleOn;
				metaCycleOff = currentInfo.MetaCycleOff;
			}
		}
		
		private LedDevice()
		{
			// If the device is absent, this returns the invalid handle. IsLedsSupported is then
			// false, and the finalizer skips the shutdown.
			handle = File.CreateFile(deviceName, 
				unchecked((int)0xC0000000), // Read + Write.
				0, // No sharing.
				null, // No security.
				3, // I.E. OPEN_EXISTING
				0, // No extra attributes.
				IntPtr.Zero);
		}
	
		/// <summary>
		/// Runs when the singleton is collected or the process ends. It reuses one zeroed
		/// SettingsInfo, where OffOnBlink 0 means LedFunction.Off, and changes only LedNum between
		/// the three calls. If CloseHandle fails, it throws an IOException.
		/// </summary>
		unsafe ~LedDevice()
		{
			if (handle != General.INVALID_HANDLE && handle != IntPtr.Zero)
			{
				// To be sure everything is off (especially the Power LED).
				//
				SettingsInfo info = new SettingsInfo();
				info.OffOnBlink = 0;
				int bytesReturned = 0;
				IntPtr pInfo = new IntPtr(&info);
				IntPtr pBytesReturned = new IntPtr(&bytesReturned);
				
				// pInfo points at info, so assigning LedNum before each call changes which LED the
				// driver switches off.
				info.LedNum = (uint)LedInstance.Red;
				File.DeviceIoControl(handle, LedSettingsId,
					pInfo, Marshal.SizeOf(info), IntPtr.Zero, 0,
					pBytesReturned, IntPtr.Zero);
	
				info.LedNum = (uint)LedInstance.Yellow;
				File.DeviceIoControl(handle, LedSettingsId,
					pInfo, Marshal.SizeOf(info), IntPtr.Zero, 0,
					pBytesReturned, IntPtr.Zero);
				
				info.LedNum = (uint)LedInstance.Green;
				File.DeviceIoControl(handle, LedSettingsId,
					pInfo, Marshal.SizeOf(info), IntPtr.Zero, 0,
					pBytesReturned, IntPtr.Zero);
				
				int bResult = Handles.CloseHandle(handle);
				
				if (bResult == 0)
				{
					// Get extended error information.
					int ierr = Error.GetLastError();
					string errString = Error.GetFormatMessage(ierr);
					
					throw new System.IO.IOException(
						"LedDevice: CloseHandle() failed. GetLastError() = \"" + errString + "\"");
				}
			}
		}
	}
}
