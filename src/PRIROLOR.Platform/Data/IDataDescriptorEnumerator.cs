/*
 * Narrows IEnumerator so that enumerating a data descriptor collection returns IDataDescriptor
 * values without casts.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    [Guid("B062F2E6-C449-4153-AB5C-4AA8DE59CC8E")]
    [Description("Data Descriptor enumerator")]
    public interface IDataDescriptorEnumerator: IEnumerator
    {
        #region Properties
        IDataDescriptor Current { get; }
        #endregion
    }
}
