/*
 * Declares a COM-dual long-array parameter with whole-array and indexed access; Validate takes one
 * element or an array, and int arguments widen to long implicitly.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorInt64</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("1150DBFB-BF39-4398-92CD-A7F5730AAF4F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorInt64 : IParameter, IParameterLock
    {
        long[] Value { get; set; }
        long this[int index] { get; set; }

        bool Validate(long value);
        bool Validate(long[] value);
    }
}
