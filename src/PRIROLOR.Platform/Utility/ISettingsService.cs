/*
 * Central settings registry where parameters and containers are registered under a full name or
 * below an owning object, then found through three indexers. Registered settings are loaded, saved
 * or unloaded either all at once or for one SettingType and SettingSource pair. Before and after
 * action events plus PropertyChanged let callers observe the service, and the service itself is
 * enumerable.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsService : IEnumerable
	{
        event SettingsActionEventHandler AfterAction;

        event SettingsBeforeActionEventHandler BeforeAction;

        event PropertyChangedEventHandler PropertyChanged;

        bool IsDirty
        {
            get;
        }

        ISetting this[string fullName] 
        {
            get;
        }

        ISetting this[object obj, string name] 
        {
            get;
        }

        ISettingContainer this[object obj] 
        {
            get;
        }

        /// <summary>
        /// The pair of arguments matches the key of ISettingsProviderCollection, narrowing the
        /// dirty check to one provider slot.
        /// </summary>
        bool CheckIsDirty(SettingType settingType, SettingSource settingSource);

        /// <summary>
        /// Reads a value by full name without an ISetting in hand; the out parameters are the same
        /// as ISettingsProvider.GetValue, and the extra pair selects the provider slot.
        /// </summary>
        bool GetValue(string fullName, Type type, SettingType settingType, SettingSource settingSource, out object value, out bool undefined, out string unitText);

        void Load();

        void Load(SettingType settingType, SettingSource settingSource);

        /// <summary>
        /// Four Register forms exist: with or without an owning container object, and with or
        /// without an explicit name; each form records a Version.
        /// </summary>
        void Register(IParameter parameter, SettingType settingType, SettingSource settingSource, Version version);

        void Register(IParameter parameter, string fullName, SettingType settingType, SettingSource settingSource, Version version);

        void Register(object container, IParameter parameter, SettingType settingType, SettingSource settingSource, Version version);

        void Register(object container, IParameter parameter, string name, SettingType settingType, SettingSource settingSource, Version version);
        
        /// <summary>
        /// Containers register either at a full name or below a parent container under a short
        /// name, mirroring the two kinds of Register.
        /// </summary>
        void RegisterContainer(object container, string fullName, SettingType settingType, SettingSource settingSource, Version version);

        void RegisterContainer(object parentContainer, object container, string name, SettingType settingType, SettingSource settingSource, Version version);

        void Save();

        void Save(SettingType settingType, SettingSource settingSource);

        /// <summary>
        /// SaveForce has the same two forms as Save: all settings, or one SettingType and
        /// SettingSource pair.
        /// </summary>
        void SaveForce();

        void SaveForce(SettingType settingType, SettingSource settingSource);

        void Unload();

        void Unload(SettingType settingType, SettingSource settingSource);

        /// <summary>
        /// The Unregister forms mirror Register: all, by full name, or by container and name;
        /// containers are removed alone or from under a parent.
        /// </summary>
        void Unregister();

        void Unregister(string fullName);

        void Unregister(object container, string name);

        void UnregisterContainer(object container);

        void UnregisterContainer(object parentContainer, object container);

    }
}
