/*
 * Extends IParameter with an indexed set of element parameters. Elements can be read as IParameter
 * or as raw values through Values, and Assign, Clear and Compact manage the slots. It is exposed
 * to COM as a dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: IParameterArray 
    // ******************************************************************
    //
    [Guid( "18CBAAF4-4336-4cb9-B385-2BCB7C027AD7" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameterArray : IParameter
    {
        #region Public properties

        /// <summary>
        /// Hides the object-typed indexer inherited from IParameter with one typed as IParameter.
        /// </summary>
        IParameter this[int index] { get; set; }

        #endregion

        #region Public methods

        object Values( int index );

        void Assign( IParameter parameter, int index );

        void Clear( int index );
        
        void Compact();

        #endregion
    }
}
