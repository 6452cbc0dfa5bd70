/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordDateTimeZone;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryDateTimeZone.
    /// </summary>
    [Guid("837F1136-0878-4f5e-83B4-A8AA4C6CA882")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryDateTimeZone : IParameterTimeHistory
    {
        new ITimeHistoryRecordDateTimeZone Values(int index);
        new ITimeHistoryRecordDateTimeZone Values(DateTime utcDateTime);
        new ITimeHistoryRecordDateTimeZone Values(DateTimeZone time);
    }
}
