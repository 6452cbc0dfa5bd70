/*
 * Collection of settings providers with a typed enumerator, addressed by the same SettingType and
 * SettingSource pair that each ISettingsProvider reports.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsProviderCollection : ICollection
    {
        int Add(ISettingsProvider obj);

        void Remove(ISettingsProvider obj);

        new ISettingsProviderEnumerator GetEnumerator();

        ISettingsProvider this[SettingType settingType, SettingSource settingSource] 
        {
            get;
            set;
        }
    }
}
