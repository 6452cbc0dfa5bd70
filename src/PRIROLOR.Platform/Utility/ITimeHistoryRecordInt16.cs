/*
 * Int16 time-history record whose Value property is typed as short, exposed to COM under its own
 * GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("74A3AE1A-6385-4c04-B3F7-FD0550C28870")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordInt16 : ITimeHistoryRecord
    {
        short Value
        {
            get;
            set;
        }
    }
}
