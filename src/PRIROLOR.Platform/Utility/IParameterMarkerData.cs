/*
 * Declares a COM-dual marker that holds a StartTime and EndTime pair of DateTimeZone values and a
 * Clear call, with Changing and Changed events typed by ParameterBeforeChangeEventHandler and
 * ParameterEventHandler.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterMarkerData.
    /// </summary>
    [Guid("C29A0D77-2D13-4baa-B083-FDD16FF4A105")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterMarkerData
    {
        event ParameterEventHandler Changed;
        event ParameterBeforeChangeEventHandler Changing;

        DateTimeZone EndTime { get; set; }
        DateTimeZone StartTime { get; set; }

        void Clear();
    }
}
