/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordDateTime;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryDateTime.
    /// </summary>
    [Guid("230A7624-D91F-4723-A9BA-2EF6D477161B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryDateTime : IParameterTimeHistory
    {
        new ITimeHistoryRecordDateTime Values(int index);
        new ITimeHistoryRecordDateTime Values(DateTime utcDateTime);
        new ITimeHistoryRecordDateTime Values(DateTimeZone time);
    }
}
