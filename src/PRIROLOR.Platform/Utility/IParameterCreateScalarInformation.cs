using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterCreateScalarInformation
    // ------------------------------------------------------------------ 
    //  <summary>
    //      Contains information necessary to create a new scalar parameter.
    //  </summary>
    //  <remarks>
    //      Every write will create a new immutable object and does not change the data contained
    //      within it.
    //  </remarks>
    // ******************************************************************
    //
    [ComVisible( false )]
    public interface IParameterCreateScalarInformation<T> : IParameterCreateInformation<T>
    {
        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateScalarInformation.InitialValue
        // ------------------------------------------------------------------
        //  <summary>
        //      The initial value of the parameter.
        //  </summary>
        //  <value>
        //      -- An initial value is available and so the 'InitialValueSpecified' will return true.
        //      -- The initial value is a scalar of type T.
        //      -- The initial value can be boxed and accessed as 'object'.
        //      -- The type of unboxed object will be T.
        //  </value>
        //  <remarks>
        //      This property must be created from a constructor.  If the property is internally defined
        //      at construction time and *not* set by a constructor, this breaks this *immutable* rule.
        //  </remarks>
        // ******************************************************************
        //
        new T InitialValue { get; }
    }
}
