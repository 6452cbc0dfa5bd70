/*
 * Domain element whose validity check is held in a settable DomainValidationFunction.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("6D957CD8-17DE-4c8e-851F-882CAB75884E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomainFunction : IValueDomainElement
    {
        DomainValidationFunction Function { get; set; }
    }
}
