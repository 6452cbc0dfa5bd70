using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using Microsoft.Win32;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	public partial class SettingsStorageProviderRegistry
	{
		#region SettingsStorageProviderRegistry public methods
		// *********************************************************************
		#region Public SettingsStorageProviderRegistry methods
		/// <summary>
		/// Load a <see cref="SettingContainer"/> values from the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="settingContainer">The <see cref="ISettingContainer"/> to be loaded from the <see cref="RegistryKey"/>.</param>
		/// <returns><b>True</b> if a value was found, otherwise <b>false</b>.</returns>
		/// <remarks>
		/// This method will take care of the hierarchical relations between Settings and SettingContainers.<br/>
		/// and first open a <b>RegistryKey</b> based on the <see cref="ISetting.Container">Container</see> that this
		/// <see cref="SettingContainer"/> has been added to.<br/>
		/// The names of the Settings and SettingContainers found are passed to the <see cref="SettingsService"/>.<br/>
		/// <br/>
		/// If the container is not present, the value will not be loaded.<br/>
		/// </remarks>
		/// <exception cref="ArgumentNullException"><i>settingContainer</i> is null.</exception>
		/// <exception cref="InvalidOperationException">No initialized <see cref="RegistryKey"/> object was specified through the <see cref="RegistryKey"/> property.</exception>
		/// <exception cref="Exception">Should not occur.</exception>
		protected virtual bool LoadSettingContainer(ISettingContainer settingContainer)
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.LoadSetting - no 'TopRegistryKey' specified for loading from");
			}
			if (settingContainer == null)
			{
				throw new ArgumentNullException("settingContainer", "SettingsStorageProviderRegistry.LoadSettingContainer - 'settingContainer' must not be 'null'");
			}
			// RegistryKey of this SettingContainer
			RegistryKey thisKey = SelectRegistryKey(settingContainer.FullName, false);
			if (thisKey == null)
			{
				return false;
			}
			// locate parentKey
			ISettingContainer // has it own interface
				parent = settingContainer.Container;
			// "/" resolves to the top key, where the container markers of top-level containers
			// live.
			RegistryKey parentKey = SelectRegistryKey(parent != null ? parent.FullName : "/", false);
			if (parentKey == null)
			{
				return false;
			}
			string simpleName = settingContainer.SimpleName;
			// Check for presence of Container = true
			string containerText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Container");
			// The Container and Version markers sit in the parent key under "name$Container" and
			// "name$Version", not inside the container's own key.
			if (containerText == null )
			{
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.LoadSettingContainer - No 'Container' value found for: '{0}'", settingContainer.FullName));
			}
			bool container = SettingsStorageSupport.StringToBoolean(containerText);
			if (!container)
			{
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.LoadSettingContainer - The 'Container' element: '{0}' must be marked using '{1}/Container=\"True\"'", settingContainer.FullName, simpleName));
			}
			// Check for presence of Version
			string versionText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Version");
			// Version is currently ignored
			if (versionText == null)
			{
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.LoadSettingContainer - No 'Version' found for: '{0}'", settingContainer.FullName));
			}
			// The version is parsed only to make sure it is valid; the result is ignored.
			SettingsStorageSupport.StringToVersion(versionText);
			// Get the names of the Setting and SettingContainers in the Registry Key
			ArrayList names = new ArrayList();
			// Get value names
			foreach (string registryKeyName in thisKey.GetSubKeyNames())
			{
				// Names with the delimiter are metadata entries ($Type, $Version, $0 and so on),
				// so only the bare names of settings and sub containers are passed on.
				if (registryKeyName.IndexOf(SettingsStorageProviderRegistry.Delimiter) < 0)
				{
					names.Add(registryKeyName);
				}
			}
			foreach (string registryValueName in thisKey.GetValueNames())
			{
				if (registryValueName.IndexOf(SettingsStorageProviderRegistry.Delimiter) < 0)
				{
					names.Add(registryValueName);
				}
			}
			// Create objects
			((ISettingsAdministrationService)settingsService).SetNames(
				settingContainer,
				(string[])names.ToArray(ParameterUtil.typeString)
				);
			// Closes open keys
			if (parentKey != topRegistryKey)
			{
				parentKey.Close();
			}
			if (thisKey != topRegistryKey)
			{
				thisKey.Close();
			}
			return true;
		}
		/// <summary>
		/// Save a <see cref="SettingContainer"/> value to a <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="settingContainer">The <see cref="ISettingContainer"/> object that is to be saved (may be belonging to another <see cref="ISettingContainer"/> object).</param>
		/// <remarks>
		/// This method will take care of the hierarchical relations between SettingContainers.<br/>
		/// and first save the parent <see cref="ISettingContainer"/> based on the 'Container' property.<br/>
		/// <br/>
		/// The ISettingsStorageProvider.SaveSettingContainer will save the object as a RegistryKey and mark it
		/// in the parent RegistryKey with its Container and Version values.<br/>
		/// It's the responsibility of the ISettingsStorageProvider.SaveSetting method to save the Setting contents.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><i>settingContainer</i> is null.</exception>
		/// <exception cref="InvalidOperationException">The <b>RegistryKey</b> to save settings into is null.</exception>
		/// <exception cref="Exception">Should not occur.</exception>
		protected virtual void SaveSettingContainer(ISettingContainer settingContainer)
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.SaveSettingContainer - no 'XmlDocument' to read from");
			}
			if (settingContainer == null)
			{
				throw new ArgumentNullException("setting", "SettingsStorageProviderRegistry.SaveSettingContainer - 'settingContainer' must not be 'null'");
			}
			// locate parentKey
			ISettingContainer // has it own interface
				parent = settingContainer.Container;
			// Parents are saved first, recursing up to the root, so every ancestor key carries its
			// markers.
			if (parent != null)
			{
				// will recursively save the parent and all its parents before continuing
				parent.Save();
			}
			// RegistryKey of this SettingContainer
			RegistryKey thisKey = SelectRegistryKey(settingContainer.FullName, true);
			if (thisKey == null)
			{
				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.SaveSettingContainer - could not create RegistryKey for 'setting' container: '{0}'", settingContainer.FullName));
			}
			RegistryKey parentKey = SelectRegistryKey(parent != null ? parent.FullName : "/", true);
			if (parentKey == null)
			{
				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.SaveSettingContainer - could not create RegistryKey for parent of 'setting' container: '{0}'", settingContainer.FullName));
			}
			string simpleName = settingContainer.SimpleName;
			// Write Container (always True)
			string containerText = SettingsStorageSupport.BooleanToString(true);
			// Stored as text so the loader can read it back with StringToBoolean.
			parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Container", containerText);
			// Write Version
			string versionText = SettingsStorageSupport.VersionToString(settingContainer.Version);
			parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Version", versionText);
			// close registry keys
			if (parentKey != topRegistryKey)
			{
				parentKey.Close();
			}
			if (thisKey != topRegistryKey)
			{
				thisKey.Close();
			}
		}
		/// <summary>
		/// Read a <see cref="SettingContainer"/> value from a <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="parentFullName">The full name of the parent <see cref="ISettingContainer"/> (or <b>null</b>).</param>
		/// <param name="simpleName">The simple name of the object.<br/>
		/// The <i>parentFullName</i> and <i>simpleName</i> combined will specify the full hierarchical path of the value 
		/// to be loaded.</param>
		/// <param name="value">The object value found.<br/>
		/// If nothing was found the returned value in 'value' will be <b>null</b>.</param>
		/// <returns><b>True</b> if a value was found, otherwise <b>false</b>.</returns>
		/// <remarks>
		/// The Version of the <see cref="SettingContainerValue"/> is always considered a match.<br/>
		/// <br/>
		/// The value returned in <i>value</i> will be a <see cref="T:String[]"/> value containing the
		/// value names with the <see cref="RegistryKey"/>.<br/>
		/// </remarks>
		/// <exception cref="ArgumentException"><i>simpleName</i> must not be <b>null</b> or blank.</exception>
		/// <exception cref="InvalidOperationException">No initialized <see cref="RegistryKey"/> object was specified through the <see cref="RegistryKey"/> property.</exception>
		/// <exception cref="Exception">Should not occur.</exception>
		protected virtual bool ReadSettingContainerValue(string parentFullName, string simpleName, out object value)
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.ReadSettingContainerValue - no 'RegistryKey' to save into");
			}
			if (simpleName == null || simpleName.Length == 0)
			{
				throw new ArgumentException("SettingsStorageProviderRegistry.ReadSettingContainerValue - 'simpleName' must not be 'null' or blank");
			}
			value = null;
			string simpleFullName = (parentFullName != null ? parentFullName + "/" : "") + simpleName;
			// RegistryKey of this SettingContainer
			RegistryKey thisKey = SelectRegistryKey(simpleFullName, false);
			if (thisKey == null)
			{
				return false;
			}
			// locate parentKey
			RegistryKey parentKey = SelectRegistryKey(parentFullName != null ? parentFullName : "/", false);
			if (parentKey == null)
			{
				return false;
			}
			// Check for presence of Container = true
			string containerText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Container");
			if (containerText == null )
			{
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.ReadSettingContainerValue - No 'Container' value found for: '{0}'", (parentFullName != null ? parentFullName + "/" : "") + simpleName));
			}
			bool container = SettingsStorageSupport.StringToBoolean(containerText);
			if (!container)
			{
				// This message places parentFullName and simpleName differently from the other
				// paths, so the names shown may differ from them.
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.ReadSettingContainerValue - The 'Container' element: '{0}' must be marked using '{1}/Container=\"True\"'", (parentFullName != null ? parentFullName + "/" : ""), simpleName));
			}

			// Get the names of the Setting and SettingContainers in the Registry Key
			ArrayList names = new ArrayList();
			// Get value names
			foreach (string registryKeyName in thisKey.GetSubKeyNames())
			{
				if (registryKeyName.IndexOf(SettingsStorageProviderRegistry.Delimiter) < 0)
				{
					names.Add(registryKeyName);
				}
			}
			foreach (string registryValueName in thisKey.GetValueNames())
			{
				if (registryValueName.IndexOf(SettingsStorageProviderRegistry.Delimiter) < 0)
				{
					names.Add(registryValueName);
				}
			}
			// Closes open registry key
			if (parentKey != topRegistryKey)
			{
				parentKey.Close();
			}
			if (thisKey != topRegistryKey)
			{
				thisKey.Close();
			}
			// Return names in an array
			value = (string[])names.ToArray(ParameterUtil.typeString);
			return true;
		}
		#endregion // Public SettingsStorageProviderRegistry methods
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry public methods
	}
}
