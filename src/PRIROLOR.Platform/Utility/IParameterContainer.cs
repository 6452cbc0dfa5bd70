using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterContainer
    // ------------------------------------------------------------------ 
    //  <summary>
    //      Interface of a class that contains parameters and is capable
    //      of managing parameter events.
    //  </summary>
    //  <remarks>
    //      It is anticipated that a module is the owner of parameters and
    //      would implement this interface.
    //  </remarks>
    // ******************************************************************
    //
    [ComVisible( false )]
    public interface IParameterContainer
    {
        #region Public properties

        ///
        // ******************************************************************
        //  PROPERTY: IParameterContainer::Parameters
        // ------------------------------------------------------------------
        //  <value>
        //      The IParameterCollection of parameters associated with this container.
        //  </value>
        // ******************************************************************
        //
        IParameterCollection Parameters { get; }


        ///
        // ******************************************************************
        //  PROPERTY: this[string]
        // ------------------------------------------------------------------
        //  <value>
        //      Search the collection of parameters for the indicated name.
        //  </value>
        // ******************************************************************
        //
        IParameter this[string name]
        {
            // Read-only, so parameters are added through the Parameters collection.
            get;
        }


        #endregion
    }
}
