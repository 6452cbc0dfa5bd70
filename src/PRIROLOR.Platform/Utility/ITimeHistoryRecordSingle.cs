/*
 * Single time-history record whose Value property is typed as float, exposed to COM under its own
 * GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("5FCAE79C-9980-43d2-9BD5-8A4DC9125A9A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordSingle : ITimeHistoryRecord
    {
        float Value
        {
            get;
            set;
        }
    }
}
