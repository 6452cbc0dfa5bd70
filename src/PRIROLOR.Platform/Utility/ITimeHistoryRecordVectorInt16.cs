/*
 * Vector time-history record whose Value property is typed as a short array, exposed to COM under
 * its own GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("492635AD-FD8F-4bd8-A1B7-68893B6F3CE9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordVectorInt16 : ITimeHistoryRecord
    {
        short[] Value
        {
            get;
            set;
        }
    }
}
