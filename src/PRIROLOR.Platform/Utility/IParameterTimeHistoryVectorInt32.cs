/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordVectorInt32;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return the plain ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryVectorInt32.
    /// </summary>
    [Guid("8E0D3681-6330-416a-9E34-44B78A60FBAA")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryVectorInt32 : IParameterTimeHistory
    {
        new ITimeHistoryRecordVectorInt32 Values(int index);
        new ITimeHistoryRecordVectorInt32 Values(DateTime utcDateTime);
        new ITimeHistoryRecordVectorInt32 Values(DateTimeZone time);
    }
}
