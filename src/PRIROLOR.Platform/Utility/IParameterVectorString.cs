/*
 * Declares a COM-dual string-array parameter with whole-array and indexed access; Validate(null)
 * does not compile, because null fits both string and string[] and neither ranks higher.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorString</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("0DA5D75F-6BF8-445e-8351-C0FF42027894")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorString : IParameter, IParameterLock
    {
        string[] Value { get; set; }
        string this[int index] { get; set; }

        bool Validate(string value);
        bool Validate(string[] value);
    }
}
