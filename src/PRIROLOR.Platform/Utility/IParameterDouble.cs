/*
 * Narrows IParameter to double values. UndefinedValue and Value hide the object-typed members of
 * the same names, and Validate gains a double overload. It is exposed to COM as a dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterDouble
    // ******************************************************************
    //
    [Guid( "D2871060-2122-4aed-A6AF-B7808A65394C" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterDouble : IParameter
    {
        #region Public properties

        double UndefinedValue { get; set; }

        double Value { get; set; }

        #endregion

        #region Public methods

        bool Validate( double value );

        #endregion
    }
}
