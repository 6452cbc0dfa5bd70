/*
 * Declares a COM-dual float-array parameter with whole-array and indexed access; passing a double
 * literal such as 1.5 to Validate needs an f suffix or a cast.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorSingle</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("93D945B9-EEC2-438f-B5A3-B5D43B90B699")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorSingle : IParameter, IParameterLock
    {
        float[] Value { get; set; }
        float this[int index]{get; set;}

        bool Validate(float value);
        bool Validate(float[] value);
    }
}
