using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterCreateInformation
    // ------------------------------------------------------------------ 
    //  <summary>
    //      Contains information necessary to create a new parameter.
    //  </summary>
    //  <remarks>
    //      Every write will create a new immutable object and does not change the data contained
    //      within it.
    //      <p/>
    //      A derived class that is a decorator must wrap another IParameterCreateInformation object.
    //      The decorator passes along calls to the wrapped object in addition to performing
    //      any decoration.
    //  </remarks>
    // ******************************************************************
    //
    [ComVisible( false )]
    public interface IParameterCreateInformation
    {
        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateInformation.InitialValue
        // ------------------------------------------------------------------
        //  <summary>
        //      The initial value of the parameter.
        //  </summary>
        //  <value>
        //      -- The default value is null to indicate that the initial value is not there
        //         and not ready to be created.
        //      -- An initial value is available and so the 'InitialValueSpecified' will return true.
        //      -- The initial value is a scalar data type.
        //      -- The initial value can be boxed and accessed as 'object'.
        //      -- The type of unboxed object will be one of the following primitive data types as
        //         defined in the PRIROLOR.Plaftorm.Type library: bool, sbyte, byte, short, ushort,
        //         int, uint, long, ulong, float, double, char.
        //  </value>
        //  <remarks>
        //      This property must be created from a constructor.  If the property is internally defined
        //      at construction time and *not* set by a constructor, this breaks this *immutable* rule.
        //  </remarks>
        // ******************************************************************
        //
        object InitialValue { get; }


        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateInformation.InitialValueSpecified
        // ------------------------------------------------------------------
        //  <summary>
        //      True if an initial value is specified.
        //  </summary>
        //  <value>
        //      -- By default the value is 'false' which indicates that there is no initial value
        //         to be created as the value of the parameter.
        //  </value>
        //  <remarks>
        //      The initial value is specified in a constructor,
        //      <p />
        //      See IParameterCreateInformation.InitialValue remarks for further discussion about
        //      whether derived properties are settable after construction.
        //  </remarks>
        // ******************************************************************
        //
        bool InitialValueSpecified { get; }


        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateInformation.Name
        // ------------------------------------------------------------------
        //  <summary>
        //      Name of the parameter.
        //  </summary>
        //  <remarks>
        //      See IParameterCreateInformation.InitialValue remarks for further discussion about
        //      whether derived properties are settable after construction.
        //  </remarks>
        // ******************************************************************
        //
        string Name { get; }


        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateInformation.Unit
        // ------------------------------------------------------------------
        //  <summary>
        //      The unit of measure in which this parameter is expressed.
        //  </summary>
        //  <remarks>
        //      See IParameterCreateInformation.InitialValue remarks for further discussion about
        //      whether derived properties are settable after construction.
        //  </remarks>
        // ******************************************************************
        //
        IUnit Unit { get; }


        ///
        // ******************************************************************
        //  PROPERTY: IParameterCreateInformation.Validations
        // ------------------------------------------------------------------
        //  <summary>
        //      The list of validations that constrains the value this parameter can have.
        //  </summary>
        //  <remarks>
        //      See IParameterCreateInformation.InitialValue remarks for further discussion about
        //      whether derived properties are settable after construction.
        //  </remarks>
        // ******************************************************************
        //
        IListReadonly<IParameterValidation> Validations { get; }


        ///
        // ******************************************************************
        //  FUNCTION: IParameterCreateInformation.AllowEdit  :  void
        // ------------------------------------------------------------------
        //  <summary>
        //      Allow the parameter creation information object to have its
        //      members edited now that the parameter itself has been created.
        //  </summary>
        //  <param name="param">
        //      The parameter which has already been created from this
        //      information.
        //  </param>
        // ******************************************************************
        //
        void AllowEdit( IParameter param );


        ///
        // ******************************************************************
        //  FUNCTION: IParameterCreateInformation.Create  :  IParameter
        // ------------------------------------------------------------------
        //  <summary>
        //      Creates the desired parameter from the information contained within
        //      this information object.
        //  </summary>
        //  <remarks>
        //      When this function is called for the first time, any additional steps involved with
        //      with binding a configured parameter to its internal representation are carried out.  By
        //      default, a non-configured parameter does not have these processes performed on it until the 
        //      Create function is called.
        //      <p />
        //      The creation flags may dictate additional processing for the creation of network parameters.
        //      <p />
        //      It is important that the functions of IParameter are not used against this parameter until after
        //      the COM server responsible for configured or network parameters has been initialized.
        //      Therefore, do not trap any exceptions that are generated by this method.
        //  </remarks>
        // ******************************************************************
        //
        IParameter Create();

    }
}
