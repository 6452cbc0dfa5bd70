using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterCreateVectorInformation
    // ------------------------------------------------------------------ 
    //  <summary>
    //      Contains information necessary to create a new vector parameter.
    //  </summary>
    //  <remarks>
    //      Every write will create a new immutable object and does not change the data contained
    //      within it.
    //  </remarks>
    // ******************************************************************
    //
    [ComVisible( false )]
    public interface IParameterCreateVectorInformation<T> : IParameterCreateInformation<T>
    {
        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateVectorInformation.InitialValue
        // ------------------------------------------------------------------
        //  <summary>
        //      The initial value of the parameter.
        //  </summary>
        //  <value>
        //      -- The initial value is a vector 'T[]' data type.
        //      -- The initial value can be boxed and accessed as 'object'.
        //  </value>
        //  <remarks>
        //      This property must be created from a constructor.  If the property is internally defined
        //      at construction time and *not* set by a constructor, this breaks this *immutable* rule.
        //  </remarks>
        // ******************************************************************
        //
        new T[] InitialValue { get; }
    }
}
