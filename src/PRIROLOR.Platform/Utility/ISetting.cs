/*
 * Declares a persisted parameter, hidden from COM, that adds load, save, forced-save, unload and
 * reset-to-default calls to IParameter and IParameterLock. Read-only state reports whether it is
 * loaded, its saved value and undefined flag, and its source, type and version, while the dirty,
 * inherit, promote and always-save flags can be set.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>ISetting</B>.
    /// </summary>
    [ComVisible(false)]
    public interface ISetting : IParameter, IParameterLock
    {
        bool AlwaysSave { get; set; }
        /// <summary>
        /// Container is get-only, and because ISettingContainer itself extends ISetting, containers
        /// can nest inside other containers.
        /// </summary>
        ISettingContainer Container { get; }
        bool DefaultWhenNotFound { get; set; }
        string FullName { get; }
        bool Inherit { get; set; }
        bool IsDirty { get; set; }
        bool IsLoaded { get; }
        bool Promote { get; set; }
        SettingType SettingType { get; }
        SettingSource SettingSource { get; }
        bool SavedUndefined { get; }
        object SavedValue { get; }
        string SimpleName { get; }
        ISettingTypeConvertibleCollection TypeConverters { get; }
        Version Version { get; }

        void Default();
        void Load();
        void Save();
        void SaveForce();
        void Unload();
    }
}
