/*
 * Enumerator over list records whose Current hides IEnumerator.Current with ValueDomainListRecord.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("F377B0EB-178B-47b1-BF1E-1EB3A4DF1176")]
    public interface IValueDomainListEnumerator : IEnumerator
    {
        new ValueDomainListRecord Current { get; }
    }
}
