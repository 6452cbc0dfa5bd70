/*
 * Declares a COM-dual short-array parameter with whole-array and indexed access; in Validate an
 * in-range int constant converts to short, but an int variable needs a cast.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorInt16</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("A34338A0-D27E-4b55-93F3-6B201B8D47C1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorInt16 : IParameter, IParameterLock
    {
        short[] Value { get; set; }
        short this[int index] { get; set; }

        bool Validate(short value);
        bool Validate(short[] value);
    }
}
