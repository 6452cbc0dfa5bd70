/*
 * Double time-history record whose Value property is typed as double, exposed to COM under its own
 * GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("F3B721D4-16D6-4057-A019-0C9DD93B165A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordDouble : ITimeHistoryRecord
    {
        double Value
        {
            get;
            set;
        }
    }
}
