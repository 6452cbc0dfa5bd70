/*
 * Enumerator over storage providers with Current typed as ISettingsStorageProvider instead of
 * object.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsStorageProviderEnumerator : IEnumerator
    {
        new ISettingsStorageProvider Current 
        {
            get;
        }
    }
}
