using System;
using System.Globalization;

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
		/// Load a <see cref="Setting"/> value from the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="setting">The <see cref="ISetting"/> to be loaded from the <see cref="RegistryKey"/>.</param>
		/// <returns><b>True</b> if a value was found, otherwise <b>false</b>.</returns>
		/// <remarks>
		/// This method will take care of the hierarchical relations between Settings and SettingContainers.<br/>
		/// and first open a <b>RegistryKey</b> based on the <see cref="ISetting.Container">Container</see> that this
		/// <see cref="ISetting"/> has been added to.<br/>
		/// <br/>
		/// If the container is not present, the value will not be loaded.<br/>
		/// </remarks>
		/// <exception cref="InvalidOperationException">No initialized <see cref="RegistryKey"/> object was specified through the <see cref="RegistryKey"/> property.</exception>
		/// <exception cref="Exception">Should not occur.</exception>
		public virtual bool LoadSetting(ISetting setting)
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.LoadSetting - no 'TopRegistryKey' specified for loading from");
			}
			if (setting == null)
			{
				throw new ArgumentNullException("setting", "SettingsStorageProviderRegistry.LoadSetting - the 'setting' must not be 'null'");
			}
			ISettingContainer // has it's own interface
				container = setting.Container;
			RegistryKey parentKey;
			if (container != null)
			{
				parentKey = SelectRegistryKey(container.FullName, false);
			}
			else
			{
				parentKey = topRegistryKey;
			}
			// A missing container key means nothing was ever saved under it; this is reported as
			// not found, not as an error.
			if (parentKey == null)
			{
				return false;
			}
			string simpleName = setting.SimpleName;
			// Check for presence of Value, Length or Undefined
			if (parentKey.GetValue(simpleName) == null && parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length") == null && parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined") == null )
			{
				return false;
			}
			string loadedTypeText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Type");
			if (loadedTypeText == null)
			{
				// Once the value exists, a missing Type or Version entry means the stored data is
				// broken, so the method throws rather than returning false.
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.Load - No 'Type' value found for setting: '{0}'", setting.FullName));
			}
			Type loadedType = SettingsStorageSupport.StringToType(loadedTypeText);
			string loadedVersionText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Version");
			if (loadedVersionText == null)
			{
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.Load - No 'Version' value found for setting: '{0}'", setting.FullName));
			}
			Version loadedVersion = SettingsStorageSupport.StringToVersion(loadedVersionText);
			object value = null;
			bool undefined = true;
			string unitText = null;
			// Get Undefined
			string undefinedText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined");
			// An Undefined entry takes priority: the value and array entries are then ignored and
			// the value stays null.
			if (undefinedText == null)
			{
				// Setting is defined
				undefined = false;
				// Check if it's an array
				string arrayLengthText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
				if (arrayLengthText == null)
				{
					// value is a string
					string valueText = (string)parentKey.GetValue(simpleName);
					if (valueText == null)
					{
						throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.Load - No 'Value' or 'Undefined' values found for setting: '{0}'", simpleName));
					}
					value = SettingsStorageSupport.StorageToValue(valueText, ParameterUtil.typeString, loadedType, setting);
				}
				else
				{
					// Length 3 reads items "$0", "$1" and "$2"; a missing item becomes null in the
					// array.
					int n = SettingsStorageSupport.StringToInt32(arrayLengthText);
					string[] valueArray = new string[n];
					for (int e = 0; e < n; e++)
					{
						// there are n items - read them to an array of string
						valueArray[e] = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString());
					}
					// value is an array of string
					value = SettingsStorageSupport.StorageToValue(valueArray, ParameterUtil.typeString, loadedType, setting);
				}
			}
			else
			{
				// is undefined
				undefined = SettingsStorageSupport.StringToBoolean(undefinedText);
			}
			// Get Unit
			unitText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Unit");
			// Give it a direct (secure) value update
			((ISettingsAdministrationService)settingsService).SetValue(setting, value, undefined, unitText);
			// Closes open key
			if (parentKey != topRegistryKey)
			{
				parentKey.Close();
			}
			return true;
		}
		/// <summary>
		/// Read a <see cref="Setting"/> value from the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="parentFullName">The full name of the parent <see cref="ISettingContainer"/> (or <b>null</b>).</param>
		/// <param name="simpleName">The simple name of the value.</param>
		/// <param name="settingType">The <see cref="System.Type"/> used if the stored type can not be resolved.</param>
		/// <param name="value">The object value found, or <b>null</b>.</param>
		/// <param name="undefined">Indicates that this was an undefined <see cref="Setting"/>.</param>
		/// <param name="unitText">The unit that was saved for the value (if any).</param>
		/// <returns><b>True</b> if a value was found, otherwise <b>false</b>.</returns>
		/// <exception cref="ArgumentException"><i>simpleName</i> must not be <b>null</b> or blank.</exception>
		/// <exception cref="InvalidOperationException">No initialized <see cref="RegistryKey"/> object was specified through the <see cref="RegistryKey"/> property.</exception>
		protected virtual bool ReadSettingValue(string parentFullName, string simpleName, Type settingType, out object value, out bool undefined, out string unitText)
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.ReadSettingValue - no 'RegistryKey' to save into");
			}
			if (simpleName == null || simpleName.Length == 0)
			{
				throw new ArgumentException("SettingsStorageProviderRegistry.ReadSettingValue - 'simpleName' must not be 'null' or blank");
			}
			value = null;
			undefined = true;
			unitText = null;
			// Used only in error messages, e.g. parent "A" and name "B" give "A/B".
			string simpleFullName = (parentFullName != null ? parentFullName + "/" : "") + simpleName;
			RegistryKey parentKey;
			if (parentFullName != null)
			{
				parentKey = SelectRegistryKey(parentFullName, false);
			}
			else
			{
				parentKey = topRegistryKey;
			}
			if (parentKey == null)
			{
				// The key returned for a parent other than the top is never closed on this path or
				// on the later ones.
				return false;
			}
			// Check for presence of Value, Length or Undefined
			if (parentKey.GetValue(simpleName) == null && parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length") == null && parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined") == null)
			{
				return false;
			}
			string loadedTypeText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Type");
			if (loadedTypeText == null)
			{
				throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.ReadSettingValue - No 'Type' value found for setting: '{0}'", simpleFullName));
			}
			Type loadedType = SettingsStorageSupport.StringToType(loadedTypeText);
			// Unlike LoadSetting, a stored type that cannot be resolved falls back to the caller's
			// type.
			if (loadedType == null)
			{
				loadedType = settingType;
			}
			// Get Undefined
			string undefinedText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined");
			if (undefinedText == null)
			{
				// Setting is defined
				undefined = false;
				// Check if it's an array
				string arrayLengthText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
				if (arrayLengthText == null)
				{
					// value is a string
					string valueText = (string)parentKey.GetValue(simpleName);
					if (valueText == null)
					{
						throw new SerializationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.ReadSettingValue - No 'Value' or 'Undefined' values found for setting: '{0}'", simpleName));
					}
					value = SettingsStorageSupport.StorageToValue(valueText, ParameterUtil.typeString, loadedType, 0);
				}
				else
				{
					int n = SettingsStorageSupport.StringToInt32(arrayLengthText);
					string[] valueArray = new string[n];
					for (int e = 0; e < n; e++)
					{
						valueArray[e] = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString());
					}
					// value is an array of string
					value = SettingsStorageSupport.StorageToValue(valueArray, ParameterUtil.typeString, loadedType, 1);
				}
			}
			else
			{
				// is undefined
				undefined = SettingsStorageSupport.StringToBoolean(undefinedText);
			}
			// Get Unit
			unitText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Unit");
			return true;
		}
		/// <summary>
		/// Save the <see cref="Setting"/> value to the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="setting">The <see cref="ISetting"/> object that is to be saved (belonging to a <see cref="ISettingContainer"/>).</param>
		/// <exception cref="ArgumentNullException"><i>setting</i> is null.</exception>
		/// <exception cref="InvalidOperationException">The <b>RegistryKey</b> to save settings into is null.</exception>
		/// <exception cref="Exception">Should not occur.</exception>
		/// <remarks>
		/// This method will take care of the hierarchical relations between Settings and SettingContainers.<br/>
		/// and first save the <see cref="ISettingContainer"/> based on the 'Container' property of the <see cref="ISetting"/>.<br/>
		/// </remarks>
		protected virtual void SaveSetting(ISetting setting)
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.SaveSetting - no 'RegistryKey' to save into");
			}
			if (setting == null)
			{
				throw new ArgumentNullException("setting", "SettingsStorageProviderRegistry.SaveSetting - the 'setting' must not be 'null'");
			}
			ISettingContainer container = setting.Container;
			if (container != null)
			{
				// Save container (might be out dated if many values has been added to the ParameterSet after saving)
				container.Save(); // will recursively save the "container" and all parents before continuing
			}
			object value;
			bool undefined;
			string unit;
			((ISettingsAdministrationService)settingsService).GetValue(setting, out value, out undefined, out unit);
			RegistryKey parentKey;
			if (container != null)
			{
				// Creates the missing container keys, so a null result is not expected here.
				parentKey = SelectRegistryKey(container.FullName, true);
			}
			else
			{
				parentKey = topRegistryKey;
			}
			if (parentKey == null)
			{
				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.SaveSettingContainer - could not create RegistryKey for 'setting': '{0}'", setting.FullName));
			}
			string simpleName = setting.SimpleName;
			// Write type
			string typeText = SettingsStorageSupport.TypeToString(setting.Type);
			// Type and Version are always rewritten, even when the value is undefined.
			parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Type", typeText);
			// Write Version
			string versionText = SettingsStorageSupport.VersionToString(setting.Version);
			parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Version", versionText);
			// Write Undefined/Value/Array
			if (undefined)
			{
				// The bool is stored through its ToString, i.e. "True", which the loader reads
				// back as a string.
				parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined", true);
				// clean up old values
				if (parentKey.GetValue(simpleName) != null)
				{
					parentKey.DeleteValue(simpleName);
				}
				string oldArrayLengthText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
				if (oldArrayLengthText != null)
				{
					// delete old array items and Length value
					int oldN = SettingsStorageSupport.StringToInt32(oldArrayLengthText);
					for (int e = 0; e < oldN; e++)
					{
						if (parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString()) != null)
						{
							parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString());
						}
					}
					parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
				}
			}
			else
			{
				if (parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined") != null)
				{
					parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Undefined");
				}
				object valueObject = SettingsStorageSupport.ValueToStorage(setting, ParameterUtil.typeString);
				// ValueToStorage returns either one string or an array; other kinds of results
				// write no value at all.
				if (valueObject is string)
				{
					parentKey.SetValue(simpleName, (string)valueObject);
					// clean up old values
					string oldArrayLengthText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
					if (oldArrayLengthText != null)
					{
						// delete old array items and Length value
						int oldN = SettingsStorageSupport.StringToInt32(oldArrayLengthText);
						for (int e = 0; e < oldN; e++)
						{
							if (parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString()) != null)
							{
								parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString());
							}
						}
						parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
					}
				}
				else if (valueObject is object[])
				{
					// The test above checks for object[], but this cast needs a real string[]; any
					// other kind of array throws here.
					string[] valueArray = (string[])valueObject;
					if (parentKey.GetValue(simpleName) != null)
					{
						parentKey.DeleteValue(simpleName);
					}
					// check for old values and delete them if longer
					int oldN = 0;
					int n = valueArray.Length;
					string oldArrayLengthText = (string)parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length");
					if (oldArrayLengthText != null)
					{
						// read old Length value
						oldN = SettingsStorageSupport.StringToInt32(oldArrayLengthText);
					}
					// Items are overwritten in place, and only the items past the new length are
					// deleted: old length 5 with new length 3 deletes "$3" and "$4".
					for (int e = 0; e < n; e++)
					{
						parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString(), valueArray[e]);
					}
					for (int e = n; e < oldN; e++)
					{
						// DeleteValue throws if the item is missing, unlike the checked deletes in
						// the other branches.
						parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + e.ToString());
					}
					// Length is written last, so an exception while writing items leaves the old
					// length in place.
					parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Length", SettingsStorageSupport.Int32ToString(n));
				}
			}
			// Write Unit
			if (unit != null && unit.Length > 0)
			{
				parentKey.SetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Unit", unit);
			}
			else if (parentKey.GetValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Unit") != null)
			{
				parentKey.DeleteValue(simpleName + SettingsStorageProviderRegistry.Delimiter + "Unit");
			}
			// Closes open key
			if (parentKey != topRegistryKey)
			{
				parentKey.Close();
			}
			((ISettingsAdministrationService)settingsService).SetValueIsSaved(setting, undefined ? null : setting.Value, undefined);
		}
		#endregion // Public SettingsStorageProviderRegistry methods
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry public methods
	}
}
