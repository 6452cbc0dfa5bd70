/*
 * Reads the boot-key bitmask from the kernel through IOCTL_OEM_GET_BOOTKEYS and answers each
 * IBootKeys property by testing one bit of it. The read happens once, on the first property query,
 * and the result is cached in static fields shared by all instances. Each new instance clears the
 * cached flag, so the next query on any instance reads the keys again. A failed read throws
 * InvalidOperationException carrying the formatted last error.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Hardware
{
	public class BootKeys2270 : PRIROLOR.BasicEnv.Hardware.IBootKeys
	{
		enum DIP
		{
      IMGLOAD      = 65536,
      NEWTOUCH     = 131072,
      BOOT_CLEAN   = 262144,
      APPDEFINED   = 524288,
      ACTIVESYNC   = 1048576,
      FSETTINGS    = 2097152,
      UPDATEAPP    = 4194304,
      RNDIS        = 8388608
    }

    const int IOCTL_OEM_GET_BOOTKEYS = 0x01011FE0;

		static bool ioctlDone;
		static int bootKeys;

		public BootKeys2270()
		{
			// ioctlDone is static, so this reset also discards the cached keys that earlier
			// instances read.
			ioctlDone = false;
		}

		//---------------------------------------
		// PRIROLOR.BasicEnv.Hardware.IBootKeys
		//---------------------------------------
		public bool CleanBootPressed
		{
			get {return DoIoctl(DIP.BOOT_CLEAN);}
		}

		public bool RestoreFactorySettingsPressed
		{
			get {return DoIoctl(DIP.FSETTINGS);}
		}

		public bool TouchCalibrationPressed
		{
			get {return DoIoctl(DIP.NEWTOUCH);}
		}

		public bool ImageDownloadPressed
		{
			get {return DoIoctl(DIP.IMGLOAD);}
		}

		public bool AppDefinedPressed
		{
			get {return DoIoctl(DIP.APPDEFINED);}
		}

		public bool ActiveSyncPressed
		{
			get {return DoIoctl(DIP.ACTIVESYNC);}
		}

		public bool RndisPressed
		{
			get {return DoIoctl(DIP.RNDIS);}
		}

		public bool UpdateApplicationPressed
		{
			get {return DoIoctl(DIP.UPDATEAPP);}
		}

		//---------------------------------------
		// _private_
		//---------------------------------------
		private unsafe bool DoIoctl(DIP mask)
		{
			if (!ioctlDone)
			{
				int readBuf;
        int ioctlSize;

				IntPtr pReadBuf = new IntPtr(&readBuf);
        IntPtr pioctlSize = new IntPtr(&ioctlSize);

				int retVal = Kernel.KernelIoControl(IOCTL_OEM_GET_BOOTKEYS,
					IntPtr.Zero, 0, pReadBuf, Marshal.SizeOf(readBuf.GetType()), pioctlSize);

				if (retVal == 0)
				{
					int errorCode = Error.GetLastError();
					string fmtMsg = Error.GetFormatMessage(errorCode);

					string msg = "KernelIoControl(IOCTL_OEM_GET_BOOTKEYS, ...) failed. GetLastError = \"" + fmtMsg + "\"";
					throw new System.InvalidOperationException(msg);
				}

				// The cache is filled only after a successful read, so a thrown failure leaves
				// ioctlDone false and the next query retries.
				bootKeys = readBuf;
				ioctlDone = true;
			}

			// Each DIP value is a single bit, so this equality works like a nonzero test. For
			// example, bootKeys 327680 (65536 + 262144) makes ImageDownloadPressed and
			// CleanBootPressed true and TouchCalibrationPressed false.
			return ((bootKeys & (int)mask) == (int)mask);
		}
	}
}
