using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    ///
    // ******************************************************************
	//  INTERFACE: INamedFormat
	// ------------------------------------------------------------------ 
    //  <summary>
    //      Contains a custom named string format and an IValueFormat object to produce the format.
    //  </summary>
	// ******************************************************************
	//
    [ComVisible( false )]
	public interface INamedFormat
	{
        #region Properties

        /// <summary>
        /// The object that produces text for the format named by Name.
        /// </summary>
        IValueFormat ValueFormat { get; }
        
        string Name { get; }

    	string Format { get; }

        #endregion
    }
}
