using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Output of a complex function block (a block built of other function blocks).
    /// </summary>
    [Guid("A3C94E17-2B6F-4D80-9E5A-C07B81F2D346")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComplexFunctionOutput : IFunctionOutput
    {
    }
}
