/*
 * Declares a COM interop update interval, read as an Int32 and set through three overloads.
 */
using System;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Data
{
    [Guid("39C595FA-E2CD-4240-BB21-3B67DB59B114")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUpdateInterval
    {
        /// <summary>
        /// Returns update interval
        /// </summary>
        Int32 UpdateInterval { get; set; }

        void SetUpdateInterval(Int32 updateInterval);

        /// <summary>
        /// Overload taking a 64-bit value, though the property reads back as Int32.
        /// </summary>
        void SetUpdateInterval(Int64 updateInterval);

        void SetUpdateInterval(TimeSpan updateInterval);
    }
}
