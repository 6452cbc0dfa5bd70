/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordVectorInt16;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return the plain ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryVectorInt16.
    /// </summary>
    [Guid("405EBD3C-9E7C-43ad-807C-22513EA7DA27")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryVectorInt16 : IParameterTimeHistory
    {
        new ITimeHistoryRecordVectorInt16 Values(int index);
        new ITimeHistoryRecordVectorInt16 Values(DateTime utcDateTime);
        new ITimeHistoryRecordVectorInt16 Values(DateTimeZone time);
    }
}
