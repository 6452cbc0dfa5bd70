/*
 * TimeSpan time-history record whose Value property is typed as TimeSpan, exposed to COM under its
 * own GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("82FA2118-7F5C-4054-9AB0-496CE1D4B291")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordTimeSpan : ITimeHistoryRecord
    {
        TimeSpan Value
        {
            get;
            set;
        }
    }
}
