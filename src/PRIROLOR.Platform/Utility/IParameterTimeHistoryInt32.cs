/*
 * Narrows IParameterTimeHistory so the three Values lookups return ITimeHistoryRecordInt32;
 * because they are declared new, implementers provide both sets, and calls through the base
 * interface still return ITimeHistoryRecord.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistoryInt32.
    /// </summary>
    [Guid("1C9EA2EE-44CB-45af-A5A6-B2955253C96B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistoryInt32 : IParameterTimeHistory
    {
        new ITimeHistoryRecordInt32 Values(int index);
        new ITimeHistoryRecordInt32 Values(DateTime utcDateTime);
        new ITimeHistoryRecordInt32 Values(DateTimeZone time);
    }
}
