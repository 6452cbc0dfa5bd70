/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordTimeSpan;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryTimeSpan.
    /// </summary>
    [Guid("4C18C8AB-E796-4829-A025-FA36CAE8CEC4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryTimeSpan : IParameterTimeHistory
    {
        new ITimeHistoryRecordTimeSpan Values(int index);
        new ITimeHistoryRecordTimeSpan Values(DateTime utcDateTime);
        new ITimeHistoryRecordTimeSpan Values(DateTimeZone time);
    }
}
