/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordSingle;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistorySingle.
    /// </summary>
    [Guid("5823C5C0-AE0A-45dc-8B98-A88051EF6433")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistorySingle : IParameterTimeHistory
    {
        new ITimeHistoryRecordSingle Values(int index);
        new ITimeHistoryRecordSingle Values(DateTime utcDateTime);
        new ITimeHistoryRecordSingle Values(DateTimeZone time);
    }
}
