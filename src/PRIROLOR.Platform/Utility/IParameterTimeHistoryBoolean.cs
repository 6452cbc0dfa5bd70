/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordBoolean;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryBoolean.
    /// </summary>
    [Guid("E9E06769-4BE4-4399-9405-A31068B0A122")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryBoolean : IParameterTimeHistory
    {
        new ITimeHistoryRecordBoolean Values(int index);
        new ITimeHistoryRecordBoolean Values(DateTime utcDateTime);
        new ITimeHistoryRecordBoolean Values(DateTimeZone time);
    }
}
