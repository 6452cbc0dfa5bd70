using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: ICollectionOfParameterContainer
    // ------------------------------------------------------------------ 
    //  <summary>
    //      A collection of parameter containers that can be searched by
    //      one of the parameters they hold.
    //  </summary>
    // ******************************************************************
    //
    [ComVisible( false )]
    public interface ICollectionOfParameterContainer<T> : ICollection<T>
        where T : class, IParameterContainer
    {
        #region Public properties

        /// <summary>
        /// Returns the container that holds the given parameter.
        /// </summary>
        T this[IParameter parameter] { get; }

        #endregion
    }
}
