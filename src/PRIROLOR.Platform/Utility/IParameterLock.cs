using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
	//  INTERFACE: IParameterLock
	// ------------------------------------------------------------------ 
    //  <summary>
    //      Interface specification for locks associated with parameters.
    //  </summary>
	// ******************************************************************
    //
    [Guid("629BA309-13CE-4300-9E7A-94A9B4F61BAF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IParameterLock
	{
        #region Public properties

        ///
        // ******************************************************************
        //  PROPERTY: IParameterLock::Enabled
        // ------------------------------------------------------------------
        //  <value>
        //      When true the parameter is locked from write access, when false
        //      write access is allowed.
        //  </value>
        // ******************************************************************
        //
        bool    Enabled{get; set;} 


        ///
        // ******************************************************************
        //  PROPERTY: IParameterLock::UserObject
        // ------------------------------------------------------------------
        //  <value>
        //      Provides the parameter access to a user specified object.  Access
        //      to this object is *not* synchronized and is only to be used as a
        //      supplement of the base ILocalizationSupport.UserIdentifier.
        //  </value>
        // ******************************************************************
        //
        object  UserObject{get; set;}

        #endregion
    }
}
