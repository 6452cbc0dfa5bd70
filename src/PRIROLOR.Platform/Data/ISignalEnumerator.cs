/*
 * Narrows IEnumerator so that enumerating a signal collection yields ISignal values; MoveNext and
 * Reset come from the base interface.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
	[Guid("D7E5A203-EDD6-40fc-871A-EDB81AF22FD9")]
	[Description("Signal enumerator")]
	public interface ISignalEnumerator : IEnumerator
    {
        #region Properties
        ISignal Current { get; }
        #endregion
    }
}
