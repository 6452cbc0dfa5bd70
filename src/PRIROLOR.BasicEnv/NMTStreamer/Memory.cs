using System;
using PRIROLOR.Platform.Utility.Win32;

namespace NMTStreamer
{
    public class Memory
    {
        static object ThisName = "Memory";

        public static Int64 AvailablePhysicalKB
        {
            get 
            {
                // Use platform invokes to determine total amount of physical virtual memory in Windows
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/globalmemorystatus.asp
                PRIROLOR.Platform.Utility.Win32.Memory.MEMORYSTATUS status = new PRIROLOR.Platform.Utility.Win32.Memory.MEMORYSTATUS();
                PRIROLOR.Platform.Utility.Win32.Memory.GlobalMemoryStatus(ref status);
                // The result is in KB, rounded down.
                return status.dwAvailPhys/1024;
            }
        }
    }
}
