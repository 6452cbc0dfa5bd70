/*
 * Extends the settings service with the provider collections behind it and with raw value access
 * per setting. A value travels with an undefined flag and a unit text.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingsAdministrationService : ISettingsService
    {
        ISettingsProviderCollection SettingsProviders 
        {
            get;
        }

        ISettingsStorageProviderCollection StorageProviders 
        {
            get; 
        }

        void GetValue(ISetting setting, out object value, out bool undefined, out string unitText);
        
        void SetValue(ISetting setting, object value, bool undefined, string unitText);

        /// <summary>
        /// Unlike SetValue, this form takes no unit text.
        /// </summary>
        void SetValueIsSaved(ISetting setting, object value, bool undefined);

        void SetNames(ISettingContainer settingContainer, string[] names);
    }
}
