/*
 * Narrows IEnumerator so that enumerating a descriptor collection yields IDescriptor values;
 * MoveNext and Reset still come from the base interface.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    [Guid("7A356153-280B-43f5-AEB2-ECD5A3C33E28")]
    [Description("Descriptor enumerator")]
    public interface IDescriptorEnumerator : IEnumerator
    {
        #region Properties
        IDescriptor Current { get; }
        #endregion
    }
}
