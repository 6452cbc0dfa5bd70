/*
 * DateTime time-history record whose Value property is typed as DateTime, exposed to COM under its
 * own GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("E8CF8BEF-A73F-415d-8395-4AE15A34E3E3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecordDateTime : ITimeHistoryRecord
    {
        DateTime Value
        {
            get;
            set;
        }
    }
}
