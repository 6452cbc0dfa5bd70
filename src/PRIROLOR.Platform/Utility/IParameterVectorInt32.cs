/*
 * Declares a COM-dual int-array parameter with whole-array and indexed access; Validate takes one
 * element or an array, and null binds to the array form.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorInt32</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("45E89B5C-A0BA-4432-A62F-17F2826B2894")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorInt32 : IParameter, IParameterLock
    {
        int[] Value { get; set; }
        int this[int index] { get; set; }

        bool Validate(int value);
        bool Validate(int[] value);
    }
}
