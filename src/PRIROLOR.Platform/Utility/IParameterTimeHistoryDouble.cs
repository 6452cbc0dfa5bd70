/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordDouble;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryDouble.
    /// </summary>
    [Guid("33019959-FC61-4ed0-9CC1-0A4530C0E825")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryDouble : IParameterTimeHistory
    {
        new ITimeHistoryRecordDouble Values(int index);
        new ITimeHistoryRecordDouble Values(DateTime utcDateTime);
        new ITimeHistoryRecordDouble Values(DateTimeZone time);
    }
}
