/*
 * DateTimeZone time-history record whose Value property is typed as DateTimeZone, exposed to COM
 * under its own GUID.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("8571506A-BD98-47fb-BCA1-1DBF04411613")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordDateTimeZone : ITimeHistoryRecord
    {
        DateTimeZone Value
        {
            get;
            set;
        }
    }
}
