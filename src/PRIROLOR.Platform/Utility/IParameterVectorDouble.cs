/*
 * Declares a COM-dual double-array parameter with whole-array and indexed access; Validate takes
 * one element or an array, and int arguments convert implicitly to double.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorDouble</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("C5386379-94CC-4411-93DD-B8A3882E682E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorDouble : IParameter, IParameterLock
    {
        double[] Value { get; set; }
        double this[int index] { get; set; }

        bool Validate(double value);
        bool Validate(double[] value);
    }
}
