/*
 * Enumerator over validation constraints whose Current hides the untyped IEnumerator.Current with
 * IValidateConstraint.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("449B7B7E-6ED1-4470-8E5D-1E68D9B4B503")]
    public interface IValidateConstraintEnumerator : IEnumerator
    {
        new IValidateConstraint Current { get; }
    }
}
