/*
 * Int32 time-history record whose Value property is typed as int, exposed to COM under its own
 * GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("818AC19C-8B26-4651-BF22-5EAC2CBEB7AE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordInt32 : ITimeHistoryRecord
    {
        int Value
        {
            get;
            set;
        }
    }
}
