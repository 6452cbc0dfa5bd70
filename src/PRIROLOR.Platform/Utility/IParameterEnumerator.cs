/*
 * Typed enumerator over an IParameterCollection, exposed to COM as a dual interface.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterEnumerator
    // ------------------------------------------------------------------ 
    //  <summary>
    //      IEnumerator implementation on the IParameterCollection.
    //  </summary>
    // ******************************************************************
    //
    [Guid( "9B9597A1-4BED-4f46-9B57-0F0DAB2585E5" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterEnumerator : IEnumerator
    {
        #region Public properties

        /// <summary>
        /// Hides IEnumerator.Current with an IParameter-typed property, so callers get parameters
        /// without casting while MoveNext and Reset still come from IEnumerator.
        /// </summary>
        IParameter Current { get; }

        #endregion
    }
}
