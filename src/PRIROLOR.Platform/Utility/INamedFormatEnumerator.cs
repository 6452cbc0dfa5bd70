using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
    //  INTERFACE: INamedFormatEnumerator
    // ------------------------------------------------------------------ 
    //  <summary>
    //      IEnumerator implementation on the INamedFormatCollection.
    //  </summary>
    // ******************************************************************
    //
    [ComVisible( false )]
    public interface INamedFormatEnumerator : IEnumerator
    {
        // Properties

        INamedFormat Current { get; }
    }
}
