/*
 * Narrows IParameter to DateTime values. UndefinedValue and Value hide the object-typed members
 * inherited from IParameter, and Validate gains a DateTime overload. It is exposed to COM as a
 * dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterDateTime
    // ******************************************************************
    //
    [Guid( "432C3B1B-3A88-4c0c-9EDB-4F5EA8F2BEC9" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterDateTime : IParameter
    {
        #region Public properties

        DateTime UndefinedValue { get; set; }

        DateTime Value { get; set; }

        #endregion

        #region Public methods

        bool Validate( DateTime value );

        #endregion
    }
}
