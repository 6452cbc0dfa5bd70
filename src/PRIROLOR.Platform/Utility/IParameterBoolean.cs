/*
 * Narrows IParameter to bool values. UndefinedValue and Value hide the object-typed members of the
 * same names, and Validate gains a bool overload. It is exposed to COM as a dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterBoolean
    // ******************************************************************
    //
    [Guid( "98F469D6-1C3F-4b7c-9700-9019296CEF35" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterBoolean : IParameter
    {
        #region Public properties

        bool UndefinedValue { get; set; }

        bool Value { get; set; }

        #endregion

        #region Public methods

        bool Validate( bool value );

        #endregion
    }
}
