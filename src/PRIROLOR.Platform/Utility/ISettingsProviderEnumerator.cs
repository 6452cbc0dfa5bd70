/*
 * Enumerator over settings providers with Current narrowed from object to ISettingsProvider.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsProviderEnumerator : IEnumerator
    {
        new ISettingsProvider Current 
        {
            get;
        }
    }
}
