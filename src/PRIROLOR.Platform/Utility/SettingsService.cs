/*
 * Keeps a registry of settings keyed by full path names that begin with '/', together with two-way
 * maps between caller-owned container objects and their SettingContainer entries. Register and
 * RegisterContainer check names and the SettingType/SettingSource flags, bind each Parameter to
 * this service through DefineSetting, and add it to the settings table; Unregister and
 * UnregisterContainer undo this, walking down through child containers, and then call
 * ClearSetting. Load sends one setting to the provider for its exact type and source and follows
 * the Inherit chain until a load succeeds, otherwise falling back to a default; Save writes along
 * the Promote chain and then records the saved value. The bulk Load, Save, SaveForce and Unload
 * methods act on every registered entry, or on those matching the flag filters, and the filtered
 * Save, SaveForce and Unload raise BeforeAction, which can cancel them, and then AfterAction.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// global SettingsService - implements ISettingsAdministrationService - ISettingsService
	/// </summary>
	[ComVisible(false)]
	public class SettingsService : ISettingsAdministrationService, ISettingsService, IEnumerable
	{
		#region Fields

		/// <summary>
		/// Maps each normalized full name (always with a leading '/') to its ISetting; holds both
		/// plain parameters and SettingContainer entries, and GetEnumerator exposes it directly.
		/// </summary>
		private Hashtable settings;
		/// <summary>
		/// Maps a caller's container object to its SettingContainer; containerObjects holds the
		/// reverse mapping, and RegisterContainer and UnregisterContainer always add to or remove
		/// from both tables together.
		/// </summary>
		private Hashtable containers;
		/// <summary>
		/// Reverse of containers, used by Unregister and UnregisterContainer to recover the
		/// caller's object for a SettingContainer so they can call the object-based overloads.
		/// </summary>
		private Hashtable containerObjects;
		/// <summary>
		/// Indexed by a (SettingType, SettingSource) pair; Load, Save, GetValue and the
		/// RaiseBefore/AfterChange lookups all start from this collection.
		/// </summary>
		private SettingsProviderCollection settingsProviders;
		private SettingsStorageProviderCollection storageProviders;
		/// <summary>
		/// Cached result exposed by ISettingsService.IsDirty; it changes only through
		/// InternalSetDirty.
		/// </summary>
		private bool isDirty;

		#endregion

		#region Event, PropertyChanged

		public virtual event SettingsActionEventHandler AfterAction;
		public virtual event SettingsBeforeActionEventHandler BeforeAction;
		public virtual event PropertyChangedEventHandler PropertyChanged;

		#region RaiseEvent & CriticalReexecutionPreventer

		/// <summary>
		/// Used by InternalSetDirty to announce "IsDirty"; does nothing when no handler is
		/// attached.
		/// </summary>
		protected virtual void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Raised after the filtered Save, SaveForce and Unload methods finish, and by
		/// RaiseAfterChange once a storage provider has been mapped to its type and source.
		/// </summary>
		protected virtual void OnAfterAction(SettingAction action, SettingType settingType, SettingSource settingSource)
		{
			if (AfterAction != null)
				AfterAction(this, new SettingsEventArgs(action, settingType, settingSource));
		}

		/// <summary>
		/// Returns true when nobody listens; otherwise all handlers share one event args object,
		/// and the action is vetoed when Fail is true after they have run, so the caller skips the
		/// whole action and its AfterAction.
		/// </summary>
		protected virtual bool OnBeforeAction(SettingAction action, SettingType settingType, SettingSource settingSource)
		{
			if (BeforeAction != null)
			{
				SettingsBeforeEventArgs e = new SettingsBeforeEventArgs(action, settingType, settingSource, false);
				BeforeAction(this, e);
				return !e.Fail;
			}
			else
				return true;
		}

		#endregion

		#endregion

		#region IsDirty

		/// <summary>
		/// Setting true is stored as it is. Clearing while the cached flag is true rescans every
		/// registered setting, so the flag stays true while any other setting is still dirty; for
		/// example, with two dirty settings, a call with false finds the second one and keeps
		/// isDirty true. PropertyChanged fires on every call, even when the value does not change.
		/// </summary>
		protected internal virtual void InternalSetDirty(bool isDirty)
		{
			if (isDirty == false)
				if (this.isDirty == true)
					isDirty = ((ISettingsService)this).CheckIsDirty(SettingType.All, SettingSource.All);

			this.isDirty = isDirty;
			OnPropertyChanged("IsDirty");
		}

		#endregion

		#region InternalLoad, InternalSave

		/// <summary>
		/// Loads one setting from storage. If no provider is registered for its exact type and
		/// source, it returns without touching the current value or applying a default.
		/// </summary>
		internal void Load(ISetting setting)
		{
			if (setting == null)
				throw new ArgumentNullException("setting", "SettingsService.Load - the 'setting' must not be 'null'");

			Parameter parameter = setting as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.Load - currently only 'setting's that are derived from 'Parameter' can be used");

			ISettingsProvider settingsProvider = settingsProviders[setting.SettingType, setting.SettingSource];
			if (settingsProvider == null)
				return;


			// Tries the first provider; only when the load fails and setting.Inherit is true does
			// it move to that provider's Inherit provider. The loop ends on success, when Inherit
			// is false, or when the chain reaches null. For example, a failed first provider with
			// Inherit set moves to its parent, and if that one succeeds the loop stops with
			// success true.
			bool success = false;
			while (success == false && settingsProvider != null)
			{
				success = settingsProvider.Load(setting);
				if (success == false && setting.Inherit)
				{
					settingsProvider = settingsProvider.Inherit;
				}
				else
					settingsProvider = null;
			}

			// No provider in the chain supplied a value: DefaultWhenNotFound decides between a
			// default that is marked as defined and an undefined, null value.
			if (success == false)
			{
				if (setting.DefaultWhenNotFound == true)
				{
					object value = ((IParameter)setting).DefaultValue;
					if (value != null)
					{
						// An ICloneable default is replaced by its Clone() result, so the
						// parameter does not hold the DefaultValue instance itself.
						if (value is ICloneable)
							value = ((ICloneable)value).Clone();
					}

					// A missing DefaultValue falls back to a value built from the parameter type:
					// an empty string for String, otherwise the result of the public parameterless
					// constructor, or the default instance of a value type.
					if (value == null)
						value = GetDefaultValue(((IParameter)setting).Type);

					// The default is stored as defined and with empty unit text.
					parameter.InternalSetSavedSettingValue(value, false, String.Empty, true);
				}
				else
				{
					// Stored as undefined with a null value and empty unit text.
					parameter.InternalSetSavedSettingValue(null, true, String.Empty, false);
				}
			}
		}

		/// <summary>
		/// Finds the type and source of the first settings provider whose StorageProviders list
		/// contains this exact storage provider instance, then raises AfterAction for them.
		/// (SettingType)0 serves as "not found", and a storage provider that no settings provider
		/// lists raises nothing.
		/// </summary>
		internal void RaiseAfterChange(SettingAction action, ISettingsStorageProvider storageProvider)
		{
			SettingType settingType = (SettingType)0;
			SettingSource settingSource = (SettingSource)0;

			foreach (ISettingsProvider settingsProvider in settingsProviders)
			{
				foreach (ISettingsStorageProvider storagePr in settingsProvider.StorageProviders)
				{
					if (storagePr == storageProvider)
					{
						settingType = settingsProvider.SettingType;
						settingSource = settingsProvider.SettingSource;
						break;
					}
				}
				// The inner break only leaves the inner loop; this check stops the outer search
				// once a match has set the type.
				if (settingType != (SettingType)0)
					break;
			}

			if (settingType == (SettingType)0)
				return;
			
			OnAfterAction(action, settingType, settingSource);
		}

		/// <summary>
		/// Same reverse lookup as RaiseAfterChange. A storage provider that no settings provider
		/// lists returns true, so the change is allowed without raising BeforeAction.
		/// </summary>
		internal bool RaiseBeforeChange(SettingAction action, ISettingsStorageProvider storageProvider)
		{
			SettingType settingType = (SettingType)0;
			SettingSource settingSource = (SettingSource)0;

			foreach (ISettingsProvider settingsProvider in settingsProviders)
			{
				foreach (ISettingsStorageProvider storagePr in settingsProvider.StorageProviders)
				{
					if (storagePr == storageProvider)
					{
						settingType = settingsProvider.SettingType;
						settingSource = settingsProvider.SettingSource;
						break;
					}
				}
				if (settingType != (SettingType)0)
					break;
			}

			if (settingType == (SettingType)0)
				return true;

			return OnBeforeAction(action, settingType, settingSource);
		}

		/// <summary>
		/// Writes one setting to storage and then records what was written as its saved value. When
		/// no provider exists for the setting's type and source, it returns early and the saved
		/// value is not updated.
		/// </summary>
		internal void Save(ISetting setting)
		{
			if (setting == null)
				throw new ArgumentNullException("setting", "SettingsService.Save - the 'setting' must not be 'null'");

			Parameter parameter = setting as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.Save - currently only 'setting's that are derived from 'Parameter' can be used");


			ISettingsProvider settingsProvider = settingsProviders[setting.SettingType, setting.SettingSource];
			if (settingsProvider == null)
				return;

			// Every provider in the chain is written, with no success check: the first provider
			// always, and then, while setting.Promote is true, each Promote provider until null.
			// With Promote false only the first provider is written.
			while (settingsProvider != null)
			{
				settingsProvider.Save(setting);			
				if (setting.Promote)
				{
					settingsProvider = settingsProvider.Promote;
				}
				else
					settingsProvider = null;
			}

			// After writing, the current value (null when undefined) and the unit's Text (empty
			// when there is no unit) become the saved state.
			bool undefined = ((IParameter)setting).Undefined;
			object value = undefined ? null : ((IParameter)setting).Value;
			string unitText = ((IParameter)setting).Unit == null ? String.Empty : ((IParameter)setting).Unit.Text;
			parameter.InternalSetSavedSettingValue(value, undefined, unitText, true);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Starts with empty tables and empty provider collections; providers must be added through
		/// the ISettingsAdministrationService collections before Load or Save can reach any
		/// storage.
		/// </summary>
		public SettingsService()
		{
			settings = new Hashtable();
			containers = new Hashtable();
			containerObjects = new Hashtable();

			settingsProviders = new SettingsProviderCollection();
			storageProviders = new SettingsStorageProviderCollection();

			isDirty = false;
		}

		#endregion

		#region Properties

		bool ISettingsService.IsDirty
		{
			get { return isDirty; }
		}

		/// <summary>
		/// The name is normalized, so "view/Width" becomes "/view/Width". Returns null both for
		/// unknown names and for settings that belong to a container; those are reached through the
		/// [object, string] indexer.
		/// </summary>
		ISetting ISettingsService.this[string fullName]
		{
			get
			{
				if (fullName == null || fullName.Length == 0)
					throw new ArgumentException("SettingsService[string] - the 'fullName' argument must not be 'null' or blank");
				// IndexOf('/') != 0 is true both when there is no slash and when the first slash
				// is not at position 0, so "a/b" (index 1) is also prefixed.
				if (fullName.IndexOf('/') != 0)
					fullName = '/' + fullName;

				ISetting setting = (ISetting)settings[fullName];
				if (setting == null)
					return null;

				if (setting.Container != null)
					return null;

				return setting;
			}
		}

		/// <summary>
		/// Looks up the SettingContainer registered for obj and asks it for the child with the
		/// given relative name; returns null when obj is not registered or has no such child.
		/// </summary>
		ISetting ISettingsService.this[object obj, string name]
		{
			get
			{
				if (obj == null)
					throw new ArgumentNullException("obj", "SettingsService[object, string] - the 'obj' argument must not be 'null'");
				if (name == null || name.Length == 0)
					throw new ArgumentException("SettingsService[object, string] - the 'name' argument must not be 'null' or blank");
				
				if (name.IndexOf('/') == 0)
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService[object, string] - the specified name of the setting; '{0}' must be a relative name (must not start with '/')", name));

				ISettingContainer settingContainer = (ISettingContainer)containers[obj];
				if (settingContainer == null)
					return null;

				ISetting setting = settingContainer[name];
				if (setting == null)
					return null;

				return setting;
			}
		}

		/// <summary>
		/// Returns null when obj has not been registered as a container.
		/// </summary>
		ISettingContainer ISettingsService.this[object obj]
		{
			get
			{
				if (obj == null)
					throw new ArgumentNullException("obj", "SettingsService[object] - the 'obj' argument must not be 'null'");

				return (ISettingContainer)containers[obj];
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The flags are bit masks: a setting takes part when it shares at least one bit with each
		/// filter, so the All values include every setting. Returns true at the first dirty match
		/// and false for an empty registry.
		/// </summary>
		bool ISettingsService.CheckIsDirty(SettingType settingType, SettingSource settingSource)
		{
			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				if (((setting.SettingType & settingType) != (SettingType)0) &&
					((setting.SettingSource & settingSource) != (SettingSource)0))
				{
					if (setting.IsDirty)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The filters must name exactly one type and one source. A top-level setting registered
		/// under the name is read from memory, and a container yields its Names. Any other name,
		/// including a setting held in a container, since the indexer hides those, is looked up
		/// through the providers, starting at the exact pair.
		/// </summary>
		bool ISettingsService.GetValue(string fullName, Type type, SettingType settingType, SettingSource settingSource, out object value, out bool undefined, out string unitText)
		{
			if (fullName == null || fullName.Length == 0)
				throw new ArgumentException("SettingsService.GetValue - 'fullName' must not be 'null' or blank");

			if (settingType == (SettingType)0)
				throw new ArgumentException("SettingsService.GetValue - 'settingType' must not be 'None'");

			if (type == null)
				throw new ArgumentNullException("type", "SettingsService.GetValue - 'type' must not be 'None'");

			SettingsUtil.CheckSingleSettingType("SettingsService.GetValue", settingType);
			SettingsUtil.CheckSingleSettingSource("SettingsService.GetValue", settingSource);

			if (fullName.IndexOf('/') != 0)
				fullName = '/' + fullName;

			bool result = false;
			bool recursive = false;
			value = null;
			undefined = true;
			// Output values used when nothing is found: value null, undefined true, unitText null.
			unitText = null;
			
			ISetting setting = ((ISettingsService)this)[fullName];
			if (setting != null)
			{
				ISettingContainer container = setting as ISettingContainer;
				if (container != null)
				{
					// A container can carry several types and sources OR-ed together by
					// RegisterContainer, so here it only has to include the requested bits, while
					// a plain setting below must match exactly.
					if ((setting.SettingType & settingType) == (SettingType)0)
						throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.GetValue - the 'container': '{0}' has not been registered for 'settingType'='{1}'", fullName, settingType.ToString()));
					if ((setting.SettingSource & settingSource) == (SettingSource)0)
						throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.GetValue - the 'container': '{0}' has not been registered for 'settingSource'='{1}'", fullName, settingSource.ToString()));

					value = container.Names;
					undefined = false;
				}
				else
				{
					if (setting.SettingType != settingType)
						throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.GetValue - the 'setting': '{0}' has does not belong to 'settingType'='{1}'", fullName, settingType.ToString()));
					if (setting.SettingSource != settingSource)
						throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.GetValue - the 'setting': '{0}' has does not belong to 'settingSource'='{1}'", fullName, settingSource.ToString()));

					undefined = ((IParameter)setting).Undefined;
					if (undefined == false)
						value = ((IParameter)setting).Value;

					IUnit unit = ((IParameter)setting).Unit;
					if (unit != null)
						unitText = unit.Text;
				}
			}
			else
			{
				ISettingsProvider settingsProvider = settingsProviders[settingType, settingSource];
				if (settingsProvider == null)
					return false;
				
				// Asks each provider in turn and follows the Inherit chain until one returns true
				// or the chain ends at null.
				while (result == false && settingsProvider != null)
				{
					result = settingsProvider.GetValue(fullName, type, out value, out undefined, out unitText);
					if (result == false && recursive == false)
					{
						settingsProvider = settingsProvider.Inherit;
					}
					else
						settingsProvider = null;
				}
			}

			return result;
		}

		/// <summary>
		/// Calls Load on every registered entry, containers included, without raising BeforeAction
		/// or AfterAction.
		/// </summary>
		void ISettingsService.Load()
		{
			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				setting.Load();
			}
		}

		/// <summary>
		/// Loads only the entries that share a bit with both filters; unlike the filtered Save and
		/// Unload, it raises no events.
		/// </summary>
		void ISettingsService.Load(SettingType settingType, SettingSource settingSource)
		{
			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				if (((setting.SettingType & settingType) != (SettingType)0) &&
					((setting.SettingSource & settingSource) != (SettingSource)0))
				{
					setting.Load();
				}
			}
		}

		/// <summary>
		/// Registers under parameter.Name as the full name. A null parameter fails the ISetting
		/// check, so it gets an ArgumentException here.
		/// </summary>
		void ISettingsService.Register(IParameter parameter, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (!(parameter is ISetting))
				throw new ArgumentException("SettingsService.Register - the 'parameter' argument must implement 'ISetting'");

			((ISettingsService)this).Register(parameter, parameter.Name, settingType, settingSource, version);
		}

		/// <summary>
		/// Top-level registration with no container: the full name is normalized in
		/// RegisterSetting, and the simple name is parameter.Name. For example, a parameter named
		/// "Width" registered as "view/Width" is stored under "/view/Width".
		/// </summary>
		void ISettingsService.Register(IParameter parameter, string fullName, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (parameter == null)
				throw new ArgumentNullException("parameter", "SettingsService.Register - the 'parameter' argument must not be 'null'");

			RegisterSetting(parameter, fullName, parameter.Name, null, settingType, settingSource, version);
		}

		/// <summary>
		/// Uses parameter.Name as the relative name inside the container.
		/// </summary>
		void ISettingsService.Register(object container, IParameter parameter, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (parameter == null)
				throw new ArgumentNullException("parameter", "SettingsService.Register - the 'parameter' argument must not be 'null'");

			((ISettingsService)this).Register(container, parameter, parameter.Name, settingType, settingSource, version);
		}

		/// <summary>
		/// The container object must already be registered, the name must be relative and unused
		/// within it, and the container's type and source masks must include the requested ones.
		/// </summary>
		void ISettingsService.Register(object container, IParameter parameter, string name, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (container == null)
				throw new ArgumentNullException("container", "SettingsService.Register - the 'container ' argument must not be 'null'");
			if (!(parameter is ISetting))
				throw new ArgumentException("SettingsService.Register - the 'parameter' argument must implement 'ISetting'");

			if (name.IndexOf('/') == 0)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Register - the specified name of the setting; '{0}' must be a relative name (must not start with '/')", name));

			SettingContainer settingContainer = (SettingContainer)containers[container];
			if (settingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Register - the 'container' specified (type: '{0}') hasn't been registered as a 'setting's container", container.GetType().ToString()));

			ISetting parentSetting = settingContainer;
			if (settingContainer[name] != null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Register - the 'setting' with name: '{0}' has already been registered with the 'container': '{1}'", name, parentSetting.FullName));
			if ((parentSetting.SettingType & settingType) == (SettingType)0)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Register - the 'container' with name: '{0}' is not registered for containing settings with the specified 'SettingType'='{1}'", parentSetting.FullName, settingType.ToString()));
			if ((parentSetting.SettingSource & settingSource) == (SettingSource)0)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Register - the 'container' with name: '{0}' is not registered for containing settings with the specified 'SettingSource'='{1}'", parentSetting.FullName, settingSource.ToString()));

			// The full name joins the container's path and the name, for example "/view" + "/" +
			// "Width" gives "/view/Width". The child is added to the container only after
			// RegisterSetting succeeds, so a failure there leaves the container unchanged.
			RegisterSetting(parameter, parentSetting.FullName + "/" + name, name, settingContainer, settingType, settingSource, version);
			settingContainer.AddSetting((ISetting)parameter);
		}

		/// <summary>
		/// Registering an object that is already registered under the same name for new flags
		/// merges them into its existing container; bits that are already present throw. A name
		/// taken by a different object, or by a plain setting, throws.
		/// </summary>
		void ISettingsService.RegisterContainer(object container, string fullName, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (container == null)
				throw new ArgumentNullException("container ", "SettingsService.RegisterContainer - the 'container' argument must not be 'null'");
			if (fullName == null || fullName.Length == 0)
				throw new ArgumentException("SettingsService.RegisterContainer - 'fullName' must not be 'null' or blank");
			if (settingType == (SettingType)0)
				throw new ArgumentException("SettingsService.RegisterContainer - 'settingType' must not be 'None'");
			SettingsUtil.CheckSingleSettingType("SettingsService.RegisterContainer", settingType);
			SettingsUtil.CheckSingleSettingSource("SettingsService.RegisterContainer", settingSource);

			if (fullName.IndexOf('/') != 0)
				fullName = '/' + fullName;

			ISetting setting = (ISetting)settings[fullName];
			SettingContainer settingContainer = (SettingContainer)containers[container];

			if (setting != null && settingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the name: '{0}' has already been registered", fullName));

			if (setting != null)
			{
				if ((setting.SettingType & settingType) != (SettingType)0)
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the 'container': '{0}' has already been registered for 'settingType'='{1}'", fullName, settingType.ToString()));
				if ((setting.SettingSource & settingSource) != (SettingSource)0)
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the 'container': '{0}' has already been registered for 'settingSource'='{1}'", fullName, settingSource.ToString()));
			}

			if (settingContainer != null)
			{
				// The flags accumulate with |=, which is why GetValue and Register test containers
				// with masks rather than by equality.
				settingContainer.settingType |= settingType;
				settingContainer.settingSource |= settingSource;
            }
			else
			{
				// The simple name drops the leading '/', so "/view" becomes "view". The new
				// container is entered into all three tables, and Hashtable.Add throws on a
				// duplicate key.
				string simpleName = fullName.Substring(1);
				settingContainer = new SettingContainer(fullName, null);
				containers.Add(container, settingContainer);
				containerObjects.Add(settingContainer, container);
				settingContainer.DefineSetting(this, simpleName, fullName, null, settingType, settingSource, version);
				settings.Add(fullName, settingContainer);
			}
		}

		/// <summary>
		/// Nested form: the full name is the parent's full name plus "/" plus name, and the parent
		/// object must already be registered.
		/// </summary>
		void ISettingsService.RegisterContainer(object parentContainer, object container, string name, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (parentContainer == null)
				throw new ArgumentNullException("container ", "SettingsService.RegisterContainer - the 'parentContainer' argument must not be 'null'");
			if (container == null)
				throw new ArgumentNullException("container ", "SettingsService.RegisterContainer - the 'container' argument must not be 'null'");
			if (name == null || name.Length == 0)
				throw new ArgumentException("SettingsService.RegisterContainer - 'name' must not be 'null' or blank");

			if (name.IndexOf('/') == 0)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the specified name of the setting container: '{0}' must be a relative name (must not start with '/')", name));
			if (settingType == (SettingType)0)
				throw new ArgumentException("SettingsService.RegisterContainer - 'settingType' must not be 'None'");
			SettingsUtil.CheckSingleSettingType("SettingsService.RegisterContainer", settingType);
			SettingsUtil.CheckSingleSettingSource("SettingsService.RegisterContainer", settingSource);

			SettingContainer parentSettingContainer = (SettingContainer)containers[parentContainer];
			if (parentSettingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the specified 'parentContainer'(of type: '{0}') has not been registered as a 'setting' container", parentContainer.GetType().ToString()));

			string fullName = ((ISetting)parentSettingContainer).FullName + "/" + name;
			ISetting setting = (ISetting)settings[fullName];

			SettingContainer settingContainer = (SettingContainer)containers[container];

			ISettingContainer foundSettingContainer = parentSettingContainer[name] as ISettingContainer;

			if (setting != null && settingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the name: '{0}' has already been registered", fullName));

			// An object that is already registered must appear among the parent's children under
			// this name, so the same object cannot be attached under another parent.
			if (settingContainer != null && foundSettingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the name: '{0}' has already been registered - but not as belonging to the specified parent container: '{1}'", fullName, ((ISetting)parentSettingContainer).FullName));

			if (setting != null)
			{
				if ((setting.SettingType & settingType) != (SettingType)0)
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the 'container': '{0}' has already been registered for 'settingType'='{1}'", fullName, settingType.ToString()));
				if ((setting.SettingSource & settingSource) != (SettingSource)0)
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.RegisterContainer - the 'container': '{0}' has already been registered for 'settingSource'='{1}'", fullName, settingSource.ToString()));
			}

			if (settingContainer != null)
			{
				settingContainer.settingType |= settingType;
				settingContainer.settingSource |= settingSource;
            }
			else
			{
				settingContainer = new SettingContainer(fullName, null);
				containers.Add(container, settingContainer);
				containerObjects.Add(settingContainer, container);
				settingContainer.DefineSetting(this, name, fullName, parentSettingContainer, settingType, settingSource, version);
				// A new container is added to the parent's children as well as to the three
				// tables, so UnregisterContainer on the parent later finds and removes it.
				parentSettingContainer.AddSetting(settingContainer);
				settings.Add(fullName, settingContainer);
			}
		}

		/// <summary>
		/// Saves every registered entry, containers included, without raising events.
		/// </summary>
		void ISettingsService.Save()
		{
			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				setting.Save();
			}
		}

		/// <summary>
		/// A veto from BeforeAction skips every save and the AfterAction. AfterAction is raised
		/// even when no entry matched the filters.
		/// </summary>
		void ISettingsService.Save(SettingType settingType, SettingSource settingSource)
		{
			if (OnBeforeAction(SettingAction.Save, settingType, settingSource) == false)
				return;

			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				if (((setting.SettingType & settingType) != (SettingType)0) &&
					((setting.SettingSource & settingSource) != (SettingSource)0))
				{
					setting.Save();
				}
			}

			OnAfterAction(SettingAction.Save, settingType, settingSource);
		}

		/// <summary>
		/// Forces a save of every registered entry without raising events.
		/// </summary>
		void ISettingsService.SaveForce()
		{
			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				setting.SaveForce();
			}
		}

		/// <summary>
		/// Same flow as the filtered Save, and the events also report SettingAction.Save.
		/// </summary>
		void ISettingsService.SaveForce(SettingType settingType, SettingSource settingSource)
		{
			if (OnBeforeAction(SettingAction.Save, settingType, settingSource) == false)
				return;

			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				if (((setting.SettingType & settingType) != (SettingType)0) &&
					((setting.SettingSource & settingSource) != (SettingSource)0))
				{
					setting.SaveForce();
				}
			}

			OnAfterAction(SettingAction.Save, settingType, settingSource);
		}

		/// <summary>
		/// Unloads every registered entry without raising events.
		/// </summary>
		void ISettingsService.Unload()
		{
			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				setting.Unload();
			}
		}

		/// <summary>
		/// A veto skips all unloads and the AfterAction; otherwise only entries that share a bit
		/// with both filters are unloaded.
		/// </summary>
		void ISettingsService.Unload(SettingType settingType, SettingSource settingSource)
		{
			if (OnBeforeAction(SettingAction.Unload, settingType, settingSource) == false)
				return;

			foreach (DictionaryEntry entry in settings)
			{
				ISetting setting = (ISetting)entry.Value;
				if (((setting.SettingType & settingType) != (SettingType)0) &&
					((setting.SettingSource & settingSource) != (SettingSource)0))
				{
					setting.Unload();
				}
			}

			OnAfterAction(SettingAction.Unload, settingType, settingSource);
		}

		/// <summary>
		/// Copies the table into an array first, because the calls below remove entries from
		/// settings, and changing a Hashtable while it is being enumerated makes the enumerator
		/// throw.
		/// </summary>
		void ISettingsService.Unregister()
		{
			int l = settings.Count;
			ISetting[] settingsArr = new ISetting[l];
			int i = 0;
			foreach (DictionaryEntry entry in settings)
				settingsArr[i++] = (ISetting)entry.Value;

			for (int k = 0; k < l; k++)
			{
				ISetting setting = settingsArr[k];
				ISettingContainer container = setting as ISettingContainer;
				// Entries whose IsSetting is false are skipped. Each entry is sent to the overload
				// matching its kind (plain or container) and its position (top-level or nested),
				// with containerObjects giving back the owning caller objects.
				if (((IParameter)setting).IsSetting)
				{
					if (container == null)
					{
						if (setting.Container == null)
							((ISettingsService)this).Unregister(setting.FullName);
						else
							((ISettingsService)this).Unregister(containerObjects[setting.Container], setting.SimpleName);
					}
					else
					{
						object obj = containerObjects[container];
						if (((ISetting)container).Container == null)
							((ISettingsService)this).UnregisterContainer(obj);
						else
							((ISettingsService)this).UnregisterContainer(containerObjects[((ISetting)container).Container], obj);
					}
				}
			}

			// Removes whatever entries remain after the loop.
			settings.Clear();
		}

		/// <summary>
		/// An unknown name is ignored. A setting held in a container throws, and UnregisterSetting
		/// rejects containers.
		/// </summary>
		void ISettingsService.Unregister(string fullName)
		{
			if (fullName == null || fullName.Length == 0)
				throw new ArgumentException("SettingsService.Unregister - the 'fullName' argument must not be 'null' or blank");

			if (fullName.IndexOf('/') != 0)
				fullName = '/' + fullName;

			ISetting setting = (ISetting)settings[fullName];
			if (setting == null)
				return;

			if (setting.Container != null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - cannot unregister the 'setting': '{0}' - it is contained in the 'setting' container: '{1}'", fullName, ((ISetting)setting.Container).FullName));

			UnregisterSetting(fullName);
		}

		/// <summary>
		/// Removes the child from the settings table first and then from the container's own child
		/// list.
		/// </summary>
		void ISettingsService.Unregister(object container, string name)
		{
			if (container == null)
				throw new ArgumentNullException("container", "SettingsService.Unregister - the 'container' argument must not be 'null'");

			if (name.IndexOf('/') == 0)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - the specified name of the setting; '{0}' must be a relative name (must not start with '/')", name));

			SettingContainer settingContainer = (SettingContainer)containers[container];
			if (settingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - the 'container' specified (type: '{0}') hasn't been registered as a 'setting's container", container.GetType().ToString()));

			ISetting setting = settingContainer[name];
			if (setting == null)
				return;

			if (setting is ISettingContainer)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - the name: '{0}' represents a 'container' - this must be unregistered using 'UnregisterContainer'", name));
			// Guards against a child found under this name whose Container is a different
			// SettingContainer.
			if (setting.Container != settingContainer)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - the name: '{0}' is a 'setting' that doesn't belong to the specified container: '{1}'", name, ((ISetting)settingContainer).FullName));

			UnregisterSetting(setting.FullName);
			settingContainer.RemoveSetting(setting);
		}

		/// <summary>
		/// Removes a top-level container and, recursively, everything beneath it. An unregistered
		/// object is ignored, and a nested container must go through the two-argument overload.
		/// </summary>
		void ISettingsService.UnregisterContainer(object container)
		{
			if (container == null)
				throw new ArgumentException("SettingsService.UnregisterContainer - 'container' must not be 'null'");

			ISettingContainer settingContainer = (ISettingContainer)containers[container];
			if (settingContainer == null)
				return;

			if (((ISetting)settingContainer).Container != null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.UnregisterContainer - cannot unregister the 'setting' container: '{0}' - it is contained in the 'setting' container: '{1}'", ((ISetting)settingContainer).FullName, ((ISetting)((ISetting)settingContainer).Container).FullName));

			Parameter parameter = settingContainer as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.UnregisterContainer - currently only 'setting's that are derived from 'Parameter' can be used");

			// The children are copied first, because each Unregister or UnregisterContainer call
			// below removes a child from this container while the loop runs.
			ICollection collection = settingContainer;
			int l = collection.Count;
			ISetting[] settingsArr = new ISetting[l];

			collection.CopyTo(settingsArr, 0);

			for (int i = 0; i < l; i++)
			{
				ISetting setting = settingsArr[i];
				ISettingContainer subSettingContainer = setting as ISettingContainer;
				if (subSettingContainer != null)
				{
					((ISettingsService)this).UnregisterContainer(container, containerObjects[setting]);
				}
				else
				{
					((ISettingsService)this).Unregister(container, setting.SimpleName);
				}
			}

			// The container itself is removed only after all of its children, from all three
			// tables, and then unbound with ClearSetting.
			containers.Remove(container);
			containerObjects.Remove(settingContainer);
			settings.Remove(((ISetting)settingContainer).FullName);
			parameter.ClearSetting();			
		}

		/// <summary>
		/// Nested form. The child must point to this parent through its Container and must also be
		/// found under its SimpleName in the parent. A mismatch between the two results throws
		/// InvalidOperationException.
		/// </summary>
		void ISettingsService.UnregisterContainer(object parentContainer, object container)
		{
			if (parentContainer == null)
				throw new ArgumentNullException("container ", "SettingsService.UnregisterContainer - the 'parentContainer' argument must not be 'null'");
			if (container == null)
				throw new ArgumentNullException("container ", "SettingsService.UnregisterContainer - the 'container' argument must not be 'null'");

			SettingContainer parentSettingContainer = (SettingContainer)containers[parentContainer];
			if (parentSettingContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.UnregisterContainer - the specified 'parentContainer'(of type: '{0}') has not been registered as a 'setting' container", parentContainer.GetType().ToString()));

			ISettingContainer settingContainer = (ISettingContainer)containers[container];
			if (settingContainer == null)
				return;
			if (((ISetting)settingContainer).Container != parentSettingContainer)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - the specified container: '{0}' doesn't belong to the specified parent container: '{1}'", ((ISetting)settingContainer).FullName, ((ISetting)parentSettingContainer).FullName));

			// The path is rebuilt from the parent's full name and the child's SimpleName; if no
			// entry exists there, the call returns without changing anything.
			string fullName = ((ISetting)parentSettingContainer).FullName + "/" + ((ISetting)settingContainer).SimpleName;
			ISetting settingReg = (ISetting)settings[fullName];
			if (settingReg == null)
				return;

			Parameter parameter = settingContainer as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.UnregisterContainer - currently only 'setting's that are derived from 'Parameter' can be used");

			ISettingContainer foundContainer = parentSettingContainer[((ISetting)settingContainer).SimpleName] as ISettingContainer;
			if (foundContainer == null)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.UnregisterContainer - 'setting' container: '{0}' does not belong to specified parent: '{1}'", ((ISetting)settingContainer).SimpleName, ((ISetting)parentSettingContainer).FullName));
			if (settingContainer != foundContainer)
				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "SettingsService.UnregisterContainer - inconsistent information retrieved for 'setting' container: '{0}'", ((ISetting)settingContainer).SimpleName));


			ICollection collection = settingContainer;
			int l = collection.Count;
			ISetting[] settingsArr = new ISetting[l];

			collection.CopyTo(settingsArr, 0);

			// Recurses into nested containers and removes plain children by name, using this
			// container's object as their parent.
			for (int i = 0; i < l; i++)
			{
				ISetting setting = settingsArr[i];
				ISettingContainer subSettingContainer = setting as ISettingContainer;
				if (subSettingContainer != null)
				{
					((ISettingsService)this).UnregisterContainer(container, containerObjects[setting]);
				}
				else
				{
					((ISettingsService)this).Unregister(container, setting.SimpleName);
				}
			}

			// After the children, the container is removed from both maps, from the parent's child
			// list and from settings, and then unbound.
			containers.Remove(container);
			containerObjects.Remove(settingContainer);
			parentSettingContainer.RemoveSetting(settingContainer);
			settings.Remove(((ISetting)settingContainer).FullName);
			parameter.ClearSetting();
		}

		#endregion

		#region ISettingsAdministrationService

		/// <summary>
		/// Lets administration code add or configure the settings providers that Load, Save and
		/// GetValue look up.
		/// </summary>
		ISettingsProviderCollection ISettingsAdministrationService.SettingsProviders
		{
			get { return settingsProviders; }
		}

		/// <summary>
		/// Storage provider collection kept by this service; RaiseBefore/AfterChange map a storage
		/// provider back to a type and source through each settings provider's own
		/// StorageProviders.
		/// </summary>
		ISettingsStorageProviderCollection ISettingsAdministrationService.StorageProviders
		{
			get { return storageProviders; }
		}

		/// <summary>
		/// Reads the in-memory value (null when undefined). The unit text here comes from
		/// ToString(CultureInfo.InvariantCulture), not from Unit.Text as in Save.
		/// </summary>
		void ISettingsAdministrationService.GetValue(ISetting setting, out object value, out bool undefined, out string unitText)
		{
			if (setting == null)
				throw new ArgumentNullException("setting", "SettingsService.GetValue - the 'setting' argument must not be 'null'");

			Parameter parameter = setting as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.GetValue - currently only 'setting's that are derived from 'Parameter' can be used");

			undefined = parameter.Undefined;
			value = undefined ? null : parameter.Value;
			IUnit unit = parameter.Unit;
			unitText = unit == null ? null : unit.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Records the value as the parameter's saved state, passing true as the last flag.
		/// </summary>
		void ISettingsAdministrationService.SetValue(ISetting setting, object value, bool undefined, string unitText)
		{
			if (setting == null)
				throw new ArgumentNullException("setting", "SettingsService.SetValue - the 'setting' argument must not be 'null'");

			Parameter parameter = setting as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.SetValue - currently only 'setting's that are derived from 'Parameter' can be used");

			parameter.InternalSetSavedSettingValue(value, undefined, unitText, true);
		}

		/// <summary>
		/// Same as SetValue, but with null unit text and false as the last flag.
		/// </summary>
		void ISettingsAdministrationService.SetValueIsSaved(ISetting setting, object value, bool undefined)
		{
			if (setting == null)
				throw new ArgumentNullException("setting", "SettingsService.SetValueIsSaved - the 'setting' argument must not be 'null'");

			Parameter parameter = setting as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.SetValueIsSaved - currently only 'setting's that are derived from 'Parameter' can be used");

			parameter.InternalSetSavedSettingValue(value, undefined, null, false);
		}

		/// <summary>
		/// Only SettingContainer instances are accepted, because InternalSetSavedNames is defined
		/// there.
		/// </summary>
		void ISettingsAdministrationService.SetNames(ISettingContainer settingContainer, string[] names)
		{
			if (settingContainer == null)
				throw new ArgumentNullException("settingContainer", "SettingsService.SetNames - the 'settingContainer' argument must not be 'null'");

			SettingContainer container = settingContainer as SettingContainer;
			if (container == null)
				throw new ArgumentException("SettingsService.SetNames - currently only 'setting' containers derived from 'SettingContainer' can be used");

			container.InternalSetSavedNames(names);
		}

		#endregion

		#region Collection Implementation

		/// <summary>
		/// Yields DictionaryEntry pairs of full name and setting, containers included, in Hashtable
		/// order.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return settings.GetEnumerator();
		}

		#endregion

		#region Auxilluaries

		/// <summary>
		/// Cached so that GetDefaultValue can test for String by reference.
		/// </summary>
		static readonly Type typeString = typeof(String);
		/// <summary>
		/// A null type gives null and String gives an empty string. A type with a public
		/// parameterless constructor is built through it. Other value types use
		/// Activator.CreateInstance, so int gives 0. Classes and interfaces without such a
		/// constructor give null, and any other type throws.
		/// </summary>
		private object GetDefaultValue(Type type)
		{
			if (type == null)
				return null;

			object value = null;
			if (Object.ReferenceEquals(type, SettingsService.typeString))
				value = String.Empty;
			else
			{
				ConstructorInfo defaultConstructorInfo = type.GetConstructor(new Type[0]);
				if (defaultConstructorInfo != null)
					value = defaultConstructorInfo.Invoke(new object[0]);
				else if (type.IsValueType)
					value = Activator.CreateInstance(type);
				else
					if (!type.IsClass && !type.IsInterface)
						throw new ArgumentException(String.Format("SettingsService.GetDefaultValue - The type: '{0}' does not have a default, public constructor", type.Name));
			}
			return value;
		}

		#endregion

		#region RegisterSetting, UnregisterSetting

		/// <summary>
		/// Shared checks for registering plain settings: exactly one type and one source, a
		/// Parameter not yet bound as a setting, and an unused normalized name.
		/// </summary>
		private void RegisterSetting(IParameter parameter, string fullName, string simpleName, ISettingContainer settingContainer, SettingType settingType, SettingSource settingSource, Version version)
		{
			if (parameter == null)
				throw new ArgumentNullException("setting", "SettingsService.Register - the 'parameter' argument must not be 'null'");
			if (!(parameter is ISetting))
				throw new ArgumentException("SettingsService.Register - the 'parameter' argument must implement 'ISetting'");

			if (fullName == null || fullName.Length == 0)
				throw new ArgumentException("SettingsService.Register - 'fullName' must not be 'null' or blank");
			if (simpleName == null || simpleName.Length == 0)
				throw new ArgumentException("SettingsService.Register - 'simpleName' must not be 'null' or blank");
			if (settingType == (SettingType)0)
				throw new ArgumentException("SettingsService.Register - 'settingType' must not be 'None'");

			SettingsUtil.CheckSingleSettingType("SettingsService.Register", settingType);
			SettingsUtil.CheckSingleSettingSource("SettingsService.Register", settingSource);

			Parameter parm = parameter as Parameter;
			if (parm == null)
				throw new ArgumentException("SettingsService.Register - currently only 'setting's that are derived from 'Parameter' can be used");

			if (parameter.IsSetting)
				throw new ArgumentException(String.Format("SettingsService.Register - 'parameter' with name: '{0}' has already been registered as a 'setting'", parm.Name));

			if (fullName.IndexOf('/') != 0)
				fullName = '/' + fullName;

			if (settings[fullName] != null)
				throw new ArgumentException(String.Format("SettingsService.Register - 'setting' with name: '{0}' has already been added", fullName));

			// DefineSetting binds the parameter to this service before it is added to the table.
			parm.DefineSetting(this, simpleName, fullName, settingContainer, settingType, settingSource, version);
			settings.Add(fullName, parameter);
		}

		/// <summary>
		/// Removes a plain setting from the table and unbinds it. Callers that work with containers
		/// remove it from the container's child list themselves.
		/// </summary>
		private void UnregisterSetting(string fullName)
		{
			if (fullName == null || fullName.Length == 0)
				throw new ArgumentException("SettingsService.Unregister - the 'fullName' argument must not be 'null' or blank");

			if (fullName.IndexOf('/') != 0)
				fullName = '/' + fullName;

			ISetting setting = (ISetting)settings[fullName];
			if (setting == null)
				return;

			// Containers have to go through UnregisterContainer so that their children and the two
			// object maps are removed as well.
			if (setting is ISettingContainer)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "SettingsService.Unregister - the name: '{0}' represents a 'container' - this must be unregistered using 'UnregisterContainer'", fullName));

			Parameter parameter = setting as Parameter;
			if (parameter == null)
				throw new ArgumentException("SettingsService.Unregister - currently only 'setting's that are derived from 'Parameter' can be used");
		
			settings.Remove(fullName);
			parameter.ClearSetting();
		}

		#endregion
	}
}
