/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordInt16;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryInt16.
    /// </summary>
    [Guid("8BE0BDC1-1CFA-485a-ACE1-62DE967ADC4F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryInt16 : IParameterTimeHistory
    {
        new ITimeHistoryRecordInt16 Values(int index);
        new ITimeHistoryRecordInt16 Values(DateTime utcDateTime);
        new ITimeHistoryRecordInt16 Values(DateTimeZone time);
    }
}
