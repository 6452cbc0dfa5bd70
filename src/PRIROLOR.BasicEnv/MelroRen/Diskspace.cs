/*
 * Gets the free and total bytes of the volume holding a directory by calling the native
 * GetDiskFreeSpaceEx through P/Invoke. It picks the coredll or Kernel32 import from the runtime
 * platform ID.
 */
using System;
using System.Runtime.InteropServices;

namespace MelroRen
{
    public class Diskspace
    {
        /// <summary>
        /// Both imports share one signature and differ only in the native library, so each DLL is
        /// bound only when its method is first called.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetDiskFreeSpaceEx")]
        internal static extern bool GetDiskFreeSpaceCE(
            string directoryName,
            ref long freeBytesAvailable,
            ref long totalBytes,
            ref long totalFreeBytes);

        [DllImport("Kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx")]
        internal static extern bool GetDiskFreeSpaceNT(
            string directoryName,
            ref long freeBytesAvailable,
            ref long totalBytes,
            ref long totalFreeBytes);

        /// <summary>
        /// Calls GetDiskFreeSpaceEx from coredll on Windows CE and from Kernel32 on NT. Any other
        /// platform throws. bytesAvailable is the quota-aware free space for the caller. Returns
        /// false when the API fails.
        /// </summary>
        public static bool FreeBytesAvailable(string driveName, ref long bytesAvailable, ref long totalBytes)
        {
            // The outputs are zeroed first, so a failed call or a throw leaves them at 0, not at
            // the caller's old values.
            bytesAvailable = 0;
            totalBytes = 0;
            // The native call also reports total free bytes, which is held here and not returned.
            long freeBytes = 0;
            bool success = false;

            // Unix also takes the coredll import.
            if (Environment.OSVersion.Platform == PlatformID.WinCE || Environment.OSVersion.Platform == PlatformID.Unix)
            {
                success = Diskspace.GetDiskFreeSpaceCE(driveName, ref bytesAvailable, ref totalBytes, ref freeBytes);
            }
            else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                success = Diskspace.GetDiskFreeSpaceNT(driveName, ref bytesAvailable, ref totalBytes, ref freeBytes);
            }
            else
            {
                throw new NotImplementedException("Platform unknown");
            }

            return success;
        }


    }
}
