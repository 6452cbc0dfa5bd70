using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Redeclares Current as ILocalizationManager, hiding IEnumerator's object Current;
    /// implementers must supply both.
    /// </summary>
    public interface ILocalizationManagerEnumerator : System.Collections.IEnumerator
    {
        //
        // Summary:
        //     Gets the current element in the collection.
        //
        // Returns:
        //     The current element in the collection.
        ILocalizationManager Current { get; }
    }
}
