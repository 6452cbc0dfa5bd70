/*
 * A settings source tied to one SettingType and SettingSource pair. It reads values by full name,
 * loads and saves single settings, owns a collection of storage providers, and links to other
 * providers through the settable Inherit and Promote.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsProvider
    {
        ISettingsProvider Inherit 
        {
            get;
            set;
        }

        ISettingsProvider Promote 
        {
            get;
            set;
        }

        SettingType SettingType 
        {
            get;
        }

        SettingSource SettingSource 
        {
            get;
        }

        ISettingsStorageProviderCollection StorageProviders 
        {
            get; 
        }

        bool GetValue(string fullName, Type type, out object value, out bool undefined, out string unitText);

        bool Load(ISetting setting);

        void Save(ISetting setting);
    }
}
