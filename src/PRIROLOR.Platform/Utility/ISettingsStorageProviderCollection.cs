/*
 * Collection of storage providers that can be cleared and addressed by position or by name, with
 * both indexers settable.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsStorageProviderCollection : ICollection
    {
        int Add(ISettingsStorageProvider obj);

        void Clear();

        void Remove(ISettingsStorageProvider obj);

        /// <summary>
        /// Typed enumerator that hides ICollection's untyped one.
        /// </summary>
        new ISettingsStorageProviderEnumerator GetEnumerator();

        ISettingsStorageProvider this[int index] 
        {
            get;
            set;
        }
        
        ISettingsStorageProvider this[string name] 
        {
            get;
            set;
        }
    }
}
