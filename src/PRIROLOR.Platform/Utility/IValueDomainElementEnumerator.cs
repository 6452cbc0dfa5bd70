/*
 * Enumerator over domain elements whose Current hides the untyped IEnumerator.Current with
 * IValueDomainElement.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4CF378E0-99DA-4b38-853A-0DC1A2E3B4BD")]
    public interface IValueDomainElementEnumerator : IEnumerator
    {
        new IValueDomainElement Current { get; }
    }
}
