/*
 * Boolean time-history record whose Value property is typed as bool, exposed to COM under its own
 * GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("3557731E-D037-4220-922D-3C3ADF38FF3B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordBoolean : ITimeHistoryRecord
    {
        bool Value
        {
            get;
            set;
        }
    }
}
