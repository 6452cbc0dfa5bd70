/*
 * Declares a non-generic collection of INamedFormat objects that can be reached by position or by
 * name, with add, remove, clear and existence checks. As an interface it only states the contract:
 * duplicate and lookup rules belong to implementers.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
	//  INTERFACE: INamedFormatCollection
	// ------------------------------------------------------------------ 
    //  <summary>
    //      Contains a collection of INamedFormat objects.
    //  </summary>
	// ******************************************************************
	//
    [ComVisible( false )]
	public interface INamedFormatCollection : ICollection
	{
        #region Methods

                                // Additional methods of the collection.
        bool                    Exist(INamedFormat namedFormat);
        int                     Add(INamedFormat namedFormat);
        void                    Remove(INamedFormat namedFormat);
        void                    Clear();

        #endregion

        #region Additional members

        /// <summary>
        /// Because this typed GetEnumerator is found on the interface type, foreach over an
        /// INamedFormatCollection variable yields INamedFormat items without casts.
        /// </summary>
        INamedFormatEnumerator  GetEnumerator();

        INamedFormat            this[int index]{get; set;}
        
        INamedFormat            this[string name]{get; set;}

        #endregion
    }
}
