using System;
using System.Globalization;
using System.Xml;
using Microsoft.Win32;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	#region SettingsStorageProviderRegistry<Interface> class - Store Setting values in the registry
	/// <summary>
	/// The <see cref="SettingsStorageProviderRegistry"/> class implements the ISettingsStorageProvider interface to store
	/// Setting and SettingContainer values (and types) in the Windows Registry<br/>
	/// <br/>
	/// The structure of the <see cref="SettingsStorageProviderRegistry"/> is illustrated in this example:<br/>
	/// <code>
	/// $SettingsVersion  // A Version number indicating the Version of the <see cref="SettingsStorageProviderRegistry"/>
	///                   // The string is: majorVersion.minorVersion,
	///                   // but the minor version should be ignored unless it's greater than the internal value.
	/// MyApp
	/// {
	///     Groupbox      // Groupbox$Container - always true
	///                   // Groupbox$Version
	///         StringValue
	///                   // StringValue$Type
	///                   // StringValue$Version
	///                   // StringValue - the value
	///                   // StringValue$Unit - only saved if <see cref="Setting.Unit"/> is not empty
	///                   // StringValue$Undefined - only saved if the value is undefined
	///         StringArrayValue
	///                   // StringArrayValue$Type
	///                   // StringArrayValue$Version
	///                   // StringArrayValue$Undefined - only saved if the value is undefined
	///                   // StringArrayValue$Length - is the number of string
	///                   // StringArrayValue$i - each item in the string array
	///     }
	/// }
	/// </code>
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class SettingsStorageProviderRegistry : ISettingsStorageProvider
	{
		#region SettingsStorageProviderRegistry public methods
		// *********************************************************************
		//
		#region Public SettingsStorageProviderRegistry delimiter (used to separate names of Setting and SettingContainer values stored in the same RegistryKey
		/// <summary>
		/// The delimiter (used to separate names of Setting and SettingContainer values stored in the same RegistryKey).
		/// </summary>
		public const string Delimiter = "$";
		#endregion // Public SettingsStorageProviderRegistry delimiter (used to separate names of Setting and SettingContainer values stored in the same RegistryKey
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry public methods

		#region SettingsStorageProviderRegistry version
		/// <summary>
		/// The version of this <see cref="SettingsStorageProviderRegistry"/> implementation.<br/>
		/// </summary>
		/// <remarks>
		/// Minor changes are not to be considered.<br/>
		/// This information is only stored in the top <see cref="RegistryKey"/>.
		/// </remarks>
		private static readonly Version formatVersion = new Version(1, 0);
		#endregion // SettingsStorageProviderRegistry version

		#region Reading and writing XmlDocument's
		// *********************************************************************
		//
		#region Constants
		private const string VersionKeyValueName = Delimiter + "SettingsVersion";
		#endregion // Constants
		#endregion // Reading and writing XmlDocument's
		// *********************************************************************

		#region SettingsStorageProviderRegistry private fields
		// *********************************************************************
		//
		#region Private SettingsStorageProviderRegistry fields
		/// <summary>
		/// The <see cref="SettingsService"/> object that owns this <see cref="SettingsStorageProviderRegistry"/> object.<br/>
		/// Set by the constructor.
		/// </summary>
		private SettingsService settingsService;
		/// <summary>
		/// This <see cref="SettingsStorageProviderRegistry"/> objects name.<br/>
		/// Set by the constructor.
		/// </summary>
		private string name;
		/// <summary>
		/// Both flags are set to true by the constructor.
		/// </summary>
		private bool canRead;
		private bool canWrite;
		/// <summary>
		/// Not owned here: it is never disposed, and only sub keys opened from it are closed.
		/// </summary>
		private RegistryKey topRegistryKey;
		/// <summary>
		/// Cleared each time a new top key is assigned, so the version value is written once per
		/// key, on the first Save.
		/// </summary>
		private bool topRegistryKeySaved;
		/// <summary>
		/// Set to 0.0 when the key is cleared; otherwise it comes from the value stored in the key,
		/// or from formatVersion for an empty key.
		/// </summary>
		private Version currentVersion;
		#endregion // Private SettingsStorageProviderRegistry fields
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry private fields

		#region SettingsStorageProviderRegistry public properties
		// *********************************************************************
		/// <summary>
		/// Indicates that <see cref="SettingsStorageProviderRegistry"/> provides read access.<br/>
		/// </summary>
		/// <remarks>The default of this value is <b>true</b>.</remarks>
		public virtual bool CanRead
		{
			get
			{
				return canRead;
			}
			set
			{
				canRead = value;
			}
		}
		/// <summary>
		/// Indicates that <see cref="SettingsStorageProviderRegistry"/> provides write access.<br/>
		/// </summary>
		/// <remarks>The default of this value is <b>true</b>.</remarks>
		public virtual bool CanWrite
		{
			get
			{
				return canWrite;
			}
			set
			{
				canWrite = value;
			}
		}
		// *********************************************************************
		#region Public SettingsStorageProviderRegistry properties
		/// <summary>
		/// Return <see cref="SettingsStorageProviderRegistry"/> objects name.<br/>
		/// </summary>
		/// <remarks>The name is set by the constructor.</remarks>
		public virtual string Name
		{
			get
			{
				return name;
			}
		}
		/// <summary>
		/// Identification of the storage.<br/>
		/// In this implementation it indicates the <see cref="RegistryKey"/> Name of the top <see cref="RegistryKey"/>.<br/>
		/// </summary>
		/// <value><see cref="RegistryKey"/> Name, or <b>null</b> if no <see cref="RegistryKey"/> is set.</value>
		public virtual string StorageIdentification
		{
			get
			{
				if (topRegistryKey == null)
				{
					return null;
				}
				return topRegistryKey.Name;
			}
		}
		/// <summary>
		/// Current Version of this storage.<br/>
		/// In this implementation it indicates the <see cref="SettingsStorageProviderRegistry"/> storage format Version.
		/// It is located as a value named '$SettingsVersion' in the top <see cref="RegistryKey"/>.<br/>
		/// </summary>
		/// <value>New <see cref="System.Version"/> object with the same values as the storage Version.</value>
		public virtual Version StorageVersion
		{
			get
			{
				if (currentVersion == null)
				{
					return null;
				}
				// A clone is returned, so callers cannot change the stored version.
				return (Version)currentVersion.Clone();
			}
		}
		/// <summary>
		/// Version of this <see cref="SettingsStorageProviderRegistry"/> implementation.<br/>
		/// </summary>
		/// <value>New <see cref="System.Version"/> object with the same values as the implementation Version.</value>
		/// <remarks>
		/// Use the <see cref="StorageVersion"/> to see the Version of the loaded or saved storage version of an object.
		/// </remarks>
		public virtual Version Version
		{
			get
			{
				return (Version)SettingsStorageProviderRegistry.formatVersion.Clone();
			}
		}
		#endregion // Public SettingsStorageProviderRegistry properties
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry public properties

		#region SettingsStorageProviderRegistry public methods
		// *********************************************************************
		#region Public SettingsStorageProviderRegistry methods
		/// <summary>
		/// Read <see cref="Setting"/> or <see cref="SettingContainerValue"/> value from the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="fullName">A possible hierarchichal <see cref="Setting"/> or <see cref="SettingContainerValue"/> name to be read.</param>
		/// <param name="type">The <see cref="System.Type"/> used for the value in case the stored type can not be resolved.</param>
		/// <param name="value">The object value found.<br/>
		/// If nothing was found the returned value in 'value' will be <b>null</b>.</param>
		/// <param name="undefined">Indicates that this was an undefined <see cref="Setting"/></param>
		/// <param name="unitText">The <see cref="Setting.Unit"/> that was saved for the value (if any).</param>
		/// <returns><b>True</b> if a value was found, otherwise <b>false</b>.</returns>
		/// <remarks>
		/// If a <see cref="RegistryKey"/> exists for <i>fullName</i> the value is read as a <see cref="SettingContainerValue"/>,
		/// otherwise as a <see cref="Setting"/> value.
		/// </remarks>
		/// <exception cref="ArgumentException"><i>fullName</i> must not be <b>null</b> or blank.</exception>
		public virtual bool GetValue(string fullName, Type type, out object value, out bool undefined, out string unitText)
		{
			if (fullName == null || fullName.Length == 0)
			{
				throw new ArgumentException("SettingsStorageProviderRegistry.GetValue - 'fullName' must not be 'null' or blank");
			}
			value = null;
			undefined = true;
			unitText = null;
			bool valueFound = false;
			string parentFullName;
			string simpleName;
			{
				int lastSlash = fullName.LastIndexOf('/');
				// A slash at index 0 means a rooted single name: "/MyApp" gives the simple name
				// "MyApp" and no parent, while "A/B" gives parent "A" and simple name "B".
				if (lastSlash > 0)
				{
					parentFullName = fullName.Substring(0, lastSlash);
					simpleName = fullName.Substring(lastSlash + 1);
				}
				else
				{
					parentFullName = null;
					if (lastSlash < 0)
					{
						simpleName = fullName;
					}
					else
					{
						simpleName = fullName.Substring(1);
					}
				}
			}
			// If a sub key exists for the name, it is read as a container; otherwise it is read as
			// a plain setting value stored in the parent key.
			RegistryKey key = SelectRegistryKey(fullName, false);
			if (key != null)
			{
				// Container value
				valueFound = ReadSettingContainerValue(parentFullName, simpleName, out value);
				// For a container, undefined is just the inverse of being found; unitText stays
				// null.
				undefined = !valueFound;
			}
			else
			{
				// IParameter value
				valueFound = ReadSettingValue(parentFullName, simpleName, type, out value, out undefined, out unitText);
			}
			// Keys opened by SelectRegistryKey must be closed, but the top key belongs to the
			// caller and must stay open.
			if (key != null && key != topRegistryKey)
			{
				key.Close();
			}
			return valueFound;
		}
		/// <summary>
		/// Load <see cref="Setting"/> or <see cref="SettingContainer"/> value(s) from the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="setting">A <see cref="ISetting"/> to be loaded from the <see cref="RegistryKey"/>.</param>
		/// <returns><b>True</b> if a value was found, otherwise <b>false</b>.</returns>
		/// <exception cref="ArgumentNullException"><i>setting</i> is null.</exception>
		/// <exception cref="InvalidOperationException">No <see cref="RegistryKey"/> was specified through the <see cref="RegistryKey"/> property.</exception>
		public virtual bool Load(ISetting setting)
		{
			if (setting == null)
			{
				throw new ArgumentNullException("setting", "SettingsStorageProviderRegistry.Load - the 'setting' must not be 'null'");
			}
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.Load - no 'TopRegistryKey' specified for loading from");
			}
			// Containers are checked first because a container is also an ISetting and would
			// otherwise be loaded as a plain value.
			ISettingContainer // has it own interface
				container = setting as ISettingContainer;
			if (container != null)
			{
				return LoadSettingContainer(container);
			}
			return LoadSetting(setting);
		}
		/// <summary>
		/// Save the <see cref="Setting"/> or <see cref="SettingContainer"/> value to the <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="setting">The <see cref="ISetting"/> that is to be saved.</param>
		/// <remarks>
		/// The storage format Version is written to the top <see cref="RegistryKey"/> before the first value is saved.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><i>setting</i> is null.</exception>
		/// <exception cref="InvalidOperationException">No <see cref="RegistryKey"/> was specified through the <see cref="RegistryKey"/> property.</exception>
		public virtual void Save(ISetting setting)
		{
			if (setting == null)
			{
				throw new ArgumentNullException("setting", "SettingsStorageProviderRegistry.Save - the 'setting' must not be 'null'");
			}
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.Save - no 'RegistryKey' to save into");
			}
			// The format version is written before the first value, so a key that holds data
			// always carries its version.
			if (!topRegistryKeySaved)
			{
				SaveTopRegistryKey();
			}
			ISettingContainer // has it own interface
				container = setting as ISettingContainer;
			if (container != null)
			{
				SaveSettingContainer(container);
				return;
			}
			SaveSetting(setting);
		}
		#endregion // Public SettingsStorageProviderRegistry methods
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry public methods

		#region SettingsStorageProviderRegistry private methods
		// *********************************************************************
		/// <summary>
		/// Write the storage format Version to the top <see cref="RegistryKey"/>.
		/// </summary>
		/// <remarks>Nothing is written if <see cref="CanWrite"/> is <b>false</b> or the Version has already been written.</remarks>
		/// <exception cref="InvalidOperationException">No <see cref="RegistryKey"/> was specified through the <see cref="RegistryKey"/> property.</exception>
		private void SaveTopRegistryKey()
		{
			if (topRegistryKey == null)
			{
				throw new InvalidOperationException("SettingsStorageProviderRegistry.SaveTopRegistryKey - no 'RegistryKey' to save into");
			}
			// A read-only provider writes no version value, and topRegistryKeySaved stays false.
			if (!canWrite)
			{
				return;
			}
			if (topRegistryKeySaved)
			{
				return;
			}
			// The Version object is stored as text through its ToString, so the loader can read it
			// back as a string.
			topRegistryKey.SetValue(SettingsStorageProviderRegistry.VersionKeyValueName, SettingsStorageProviderRegistry.formatVersion);
			topRegistryKeySaved = true;
		}
		/// <summary>
		/// Open the <see cref="RegistryKey"/> for a hierarchical ('/' separated) name below the top <see cref="RegistryKey"/>.
		/// </summary>
		/// <param name="settingName">The hierarchical name.</param>
		/// <param name="createIfNotExist">Create missing sub keys if <b>true</b>.</param>
		/// <returns>The opened <see cref="RegistryKey"/> or <b>null</b> if it doesn't exist and was not to be created.</returns>
		/// <exception cref="ArgumentException"><i>settingName</i> must not be <b>null</b> or blank.</exception>
		private RegistryKey SelectRegistryKey(string settingName, bool createIfNotExist)
		{
			if (settingName == null || settingName.Length == 0)
			{
				throw new ArgumentException("SettingsStorageProviderRegistry.SelectRegistryKey - the 'settingName' must not be 'null' or blank");
			}
			// Empty parts are skipped, so "/", "A//B" and a leading or trailing slash all work;
			// "/" resolves to the top key itself.
			string[] nameParts = settingName.Split('/');
			int count = nameParts.Length;
			RegistryKey currentKey = topRegistryKey;
			for (int index = 0; index < count; index++)
			{
				string namePart = nameParts[index];
				if (namePart.Length != 0)
				{
					// Sub keys are opened writable, so the caller needs write access to the
					// registry even for reads.
					RegistryKey subKey = currentKey.OpenSubKey(namePart, true);
					if (subKey == null)
					{
						if (createIfNotExist)
						{
							subKey = currentKey.CreateSubKey(namePart);
						}
						else
						{
							// Intermediate keys are already closed, so returning here leaks only
							// currentKey, which at that point may still be open unless it is the
							// top key.
							return null;
						}
					}
					// Closes open key
					if (currentKey != topRegistryKey)
					{
						// Each step closes the key before it so only the final key is left open;
						// the caller must close it unless it is the top key.
						currentKey.Close();
					}
					currentKey = subKey;
				}
			}
			return currentKey;
		}
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry private methods

		#region SettingsStorageProviderRegistry public properties
		// *********************************************************************
		#region Public SettingsStorageProviderRegistry properties
		/// <summary>
		/// The top registry key.
		/// </summary>
		/// <value>The <see cref="RegistryKey"/>.<br/>
		/// If value is <b>null</b> this <see cref="SettingsStorageProviderRegistry"/> object can not be used for loading or saving.</value>
		/// <remarks>
		/// The <see cref="SettingsStorageProviderRegistry"/> doesn't own the <see cref="RegistryKey"/> and
		/// will never Dispose or delete the top <see cref="RegistryKey"/>.<br/>
		/// <br/>
		/// <see cref="SettingsStorageProviderRegistry"/> will not add the Version to the top <see cref="RegistryKey"/>
		/// until data is beed written to the <see cref="SettingsStorageProviderRegistry"/>.<br/>
		/// <br/>
		/// Use the <see cref="SettingsStorageProviderRegistry.Save">Save</see> method to save
		/// Settings and SettingContainers to the <see cref="RegistryKey"/>.<br/>
		/// </remarks>
		public virtual RegistryKey RegistryKey
		{
			get
			{
				return topRegistryKey;
			}
			set
			{
				// Clearing the key skips the before-change and after-change events.
				if (value == null)
				{
					topRegistryKey = null;
					currentVersion = new Version(0, 0);
					return;
				}
				// The service may refuse the change; the old key then stays in place.
				if (settingsService.RaiseBeforeChange(SettingAction.None, this) == false)
				{
					return;
				}
				string loadedVersion = (string)value.GetValue(SettingsStorageProviderRegistry.VersionKeyValueName, null);
				// A key with no version value is accepted only if it is completely empty, so a key
				// holding unrelated data is never taken over.
				if (loadedVersion == null)
				{
					// is a new empty key if no sub items
					if (value.SubKeyCount > 0 || value.ValueCount > 0)
					{
						// The key is not yet assigned at this point, so after this exception the
						// provider keeps its previous key.
						throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsStorageProviderRegistry.RegistryKey - top registry key has no '{0}' value", SettingsStorageProviderRegistry.VersionKeyValueName));
					}
					// "1.0" is the two-part form that StringToVersion reads back.
					loadedVersion = SettingsStorageProviderRegistry.formatVersion.ToString(2); // always use 2 digits
				}
				topRegistryKey = value;
				currentVersion = SettingsStorageSupport.StringToVersion(loadedVersion);
				// Reset so the version value is written into the new key on the next Save.
				topRegistryKeySaved = false;
				settingsService.RaiseAfterChange(SettingAction.None, this);
			}
		}
		#endregion // Public SettingsStorageProviderRegistry properties
		// *********************************************************************
		#endregion // SettingsStorageProviderRegistry public properties

		#region SettingsStorageProviderRegistry constructors
		/// <summary>
		/// Create a new <see cref="SettingsStorageProviderRegistry"/> object connected to the provided <see cref="SettingsService"/>.
		/// </summary>
		/// <param name="settingsService">The <see cref="SettingsService"/> to get the Setting and SettingContainers from.</param>
		/// <param name="name"><see cref="SettingsStorageProviderRegistry"/> objects name.</param>
		/// <remarks>
		/// The top <see cref="RegistryKey"/> of this <see cref="SettingsStorageProviderRegistry"/> object is initially unspecified (null).<br/>
		/// Set this <see cref="SettingsStorageProviderRegistry"/> objects <see cref="RegistryKey"/> property for the <see cref="SettingsStorageProviderRegistry"/> to be functional.<br/>
		/// </remarks>
		/// <exception cref="ArgumentNullException"><i>settingsService</i> is <b>null</b>.</exception>
		/// <exception cref="ArgumentNullException"><i>name</i> is <b>null</b> or blank.</exception>
		public SettingsStorageProviderRegistry(SettingsService settingsService, string name)
		{
			if (settingsService == null)
			{
				throw new ArgumentNullException("settingsService", "SettingsStorageProviderRegistry constructor - the 'settingsService' must not be 'null'");
			}
			if (name == null || name.Length == 0)
			{
				throw new ArgumentNullException("name", "SettingsStorageProviderRegistry constructor - the 'name' must not be 'null' or blank");
			}
			this.settingsService = settingsService;
			this.name = name;
			// Both read and write access are allowed until a caller turns them off.
			canRead = true;
			canWrite = true;
		}
		#endregion // SettingsStorageProviderRegistry constructors
	}
	#endregion // Class SettingsStorageProviderRegistry - Store Setting values in the registry
}
