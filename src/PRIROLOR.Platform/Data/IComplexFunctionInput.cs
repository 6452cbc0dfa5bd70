using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Input of a complex function block (a block built of other function blocks).
    /// </summary>
    [Guid("5B0E2D8C-71A3-4F96-B4C2-8E1D3A9F6C20")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComplexFunctionInput : IFunctionInput
    {
    }
}
