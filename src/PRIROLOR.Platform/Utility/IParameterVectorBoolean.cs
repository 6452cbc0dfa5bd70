/*
 * Declares a COM-dual bool-array parameter with whole-array and indexed access; Validate takes one
 * element or an array, and a null argument binds to the array form.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorBoolean</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("BC71C1BA-9E63-4b72-8C71-48633A988A11")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorBoolean : IParameter, IParameterLock
    {
        bool[] Value { get; set; }
        bool this[int index] { get; set; }

        bool Validate(bool value);
        bool Validate(bool[] value);
    }
}
