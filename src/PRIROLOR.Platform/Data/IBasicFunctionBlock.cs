using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// A function block made of inputs, outputs, one event handler and one computer (see
    /// IBasicFunctionBlockConfigure for the configuration side).
    /// </summary>
    [Guid("C6A7F1B2-4E0D-4A8B-9D35-2F61B0E7C4A1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicFunctionBlock : IFunctionBlock
    {
    }
}
