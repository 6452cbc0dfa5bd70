/*
 * Reports the idle time from coredll's GetIdleTime on Windows CE; on other platforms it returns
 * UInt32.MaxValue without calling the native function.
 */
using System;
using System.Runtime.InteropServices;

namespace MelroRen
{
    public class SystemIdle
    {
        [DllImport("coredll.dll", EntryPoint = "GetIdleTime")]
        private static extern uint GetIdleTimeCE();

        public static uint GetIdleTime()
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return GetIdleTimeCE();

            return UInt32.MaxValue;
        }

    }
}
