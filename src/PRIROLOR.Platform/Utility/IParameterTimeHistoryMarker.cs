/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordMarker;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryMarker.
    /// </summary>
    [Guid("72CE8EBE-8EB4-4dfc-BB0E-41A6305255A1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryMarker : IParameterTimeHistory
    {
        new ITimeHistoryRecordMarker Values(int index);
        new ITimeHistoryRecordMarker Values(DateTime utcDateTime);
        new ITimeHistoryRecordMarker Values(DateTimeZone time);
    }
}
