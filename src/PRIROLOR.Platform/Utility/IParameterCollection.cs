using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterCollection
    // ------------------------------------------------------------------ 
    //  <summary>
    //      Interface to define a collection of parameters.
    //  </summary>
    // ******************************************************************
    //
    [Guid( "C8B525B4-611E-4c18-8E4E-00C61C135502" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterCollection : ICollection, ILocalizable
    {
        #region Public events

        event ParameterCollectionBeforeEventHandler BeforeAdd;

        event ParameterCollectionEventHandler AfterAdd;

        event ParameterCollectionBeforeEventHandler BeforeRemove;

        event ParameterCollectionEventHandler AfterRemove;

        #endregion

                                // Note that ILocalizationSupport is not allowed because all COM classes implement from IDispatch and
                                // the COM Interop Marshaler will see ILocalizationSupport as derived from IDispatch as well.  Because
                                // all of our objects are 'Localizable' we can just put the interface here and not advertise the use
                                // of the interface ILocalizationSupport that may be odd to users of this API.
        #region Public properties

        ParameterCollectionType CollectionType { get; }

        /// <summary>
        /// The object that owns this collection.
        /// </summary>
        object Parent { get; }

        #endregion

        #region Methods

        bool        Exist(IParameter par);
        int         Add(IParameter par);
        /// <summary>
        /// Adds every parameter of another collection.
        /// </summary>
        void        Add(IParameterCollection collection);
        void        Remove(IParameter par);
        void        Clear();
        
        #endregion

        #region Additional members

        IParameterEnumerator    GetEnumerator();

        IParameter              this[int index]{get; set;}
        
        IParameter              this[string name]{get; set;}

        /// <summary>
        /// Looks up a parameter by its Id.
        /// </summary>
        IParameter              this[Guid id]{get; set;}

        #endregion
    }
}
