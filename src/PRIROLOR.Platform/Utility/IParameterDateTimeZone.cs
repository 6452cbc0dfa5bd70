/*
 * Narrows IParameter to DateTimeZone values, which are reference objects that carry a UTC time, a
 * zone and a DST flag. The typed UndefinedValue and Value hide the object-typed members, and
 * Validate gains a typed overload.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterDateTimeZone
    // ******************************************************************
    //
    [Guid( "97631310-14C3-4a0e-AC75-E62C5853BB65" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterDateTimeZone : IParameter
    {
        #region Public properties

        DateTimeZone UndefinedValue { get; set; }

        DateTimeZone Value { get; set; }

        #endregion

        #region Public methods

        bool Validate( DateTimeZone value );

        #endregion
    }
}
