using System;
using System.ComponentModel;
using System.Threading;

using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
	partial class Parameter : IParameterLockCOM
	{
		#region ISetting Members

		/// <summary>
		/// Gets or sets if the setting value is always saved.
		/// </summary>
		[Category("Setting")]
		[Description("If 'true' the setting value is always saved - even if it hasn't changed (used mostly for object based settings)")]
		bool ISetting.AlwaysSave
		{
			// Every ISetting member throws when the parameter is disposed or not registered as a
			// setting.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("AlwaysSave");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("AlwaysSave");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingAlwaysSave;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("AlwaysSave");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("AlwaysSave");

				bool			hasWriterLock		= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);

				try
				{
					// Test if 'value' equals current value
					if (!this.alwaysUpdate && settingAlwaysSave == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterSettingChange.AlwaysSave, value))
						// Cancel the change
						return;

					settingAlwaysSave = value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterSettingChange.AlwaysSave);
			}
		}

		/// <summary>
		/// Gets the container that this setting belongs to.
		/// </summary>
		[Category("Setting")]
		[Description("The container that this setting belongs to (a container is a collection of settings - typically belonging to a single application object)")]
		ISettingContainer ISetting.Container
		{
			// Null when dirtiness is reported straight to the settings service instead of to a
			// container.
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Container");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("Container");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingContainer;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets or sets if the default value is used when the setting is not found.
		/// </summary>
		bool ISetting.DefaultWhenNotFound
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("DefaultWhenNotFound");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("DefaultWhenNotFound");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingDefaultWhenNotFound;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("DefaultWhenNotFound");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("DefaultWhenNotFound");

				bool			hasWriterLock		= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);

				try
				{
					// Test if 'value' equals current value
					if (!this.alwaysUpdate && settingDefaultWhenNotFound == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterSettingChange.DefaultWhenNotFound, value))
						// Cancel the change
						return;

					settingDefaultWhenNotFound = value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterSettingChange.DefaultWhenNotFound);
			}
		}

		/// <summary>
		/// Gets the full 'path' name of the setting.
		/// </summary>
		[Category("Setting")]
		[Description("The full 'path' name of the setting - e.g. '/Project/Analyser/LevelAC/SampleRate'")]
		string ISetting.FullName
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("FullName");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("FullName");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingFullName;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets or sets if the setting value is read from higher level sources.
		/// </summary>
		[Category("Setting")]
		[Description("If 'true' the setting value is read from higher level 'SettingSource's - if not found at the primary source")]
		bool ISetting.Inherit
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Inherit");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("Inherit");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingInherit;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Inherit");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("Inherit");

				bool			hasWriterLock		= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);

				try
				{
					// Test if 'value' equals current value
					if (!this.alwaysUpdate && settingInherit == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterSettingChange.Inherit, value))
						// Cancel the change
						return;

					settingInherit = value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterSettingChange.Inherit);
			}
		}

		/// <summary>
		/// Gets or sets if the setting has changed from the saved value.
		/// </summary>
		[Category("Setting")]
		[Description("If 'true' the setting has changed from the value saved in persistent media")]
		bool ISetting.IsDirty
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("IsDirty");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("IsDirty");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingIsDirty;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			// Goes through SetIsDirty, which can raise the flag but never clear it.
			set
			{
				SetIsDirty(value);
			}
		}

		/// <summary>
		/// Gets if the setting value has been loaded.
		/// </summary>
		[Category("Setting")]
		[Description("If 'true' the setting value has been read from persistent media")]
		bool ISetting.IsLoaded
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("IsLoaded");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("IsLoaded");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingIsLoaded;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets or sets if the setting value is written to higher level sources.
		/// </summary>
		[Category("Setting")]
		[Description("If 'true' the setting value will be written to higher level 'SettingSource's when saved")]
		bool ISetting.Promote
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Promote");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("Promote");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingPromote;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
			set
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("Promote");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("Promote");

				bool			hasWriterLock		= false;
				LockCookie		writerLockCookie	= new LockCookie();

				if (synchronized)
					hasWriterLock = AcquireWriteLock(ref writerLockCookie);

				try
				{
					// Test if 'value' equals current value
					if (!this.alwaysUpdate && settingPromote == value)
						return;

					// Test if event handlers deny the new value
					if (OnBeforeChange(ParameterSettingChange.Promote, value))
						// Cancel the change
						return;

					settingPromote = value;
				}
				finally
				{
					if (synchronized)
						ReleaseWriteLock(hasWriterLock, ref writerLockCookie);
				}

				OnAfterChange(ParameterSettingChange.Promote);
			}
		}

		/// <summary>
		/// Gets the setting group.
		/// </summary>
		[Category("Setting")]
		[Description("The setting group - e.g. 'Domain' or 'Preferences'")]
		SettingType ISetting.SettingType
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SettingType");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("SettingType");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingType;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets the source of the setting value.
		/// </summary>
		[Category("Setting")]
		[Description("The source of the setting value - e.g. 'Project' or 'User'")]
		SettingSource ISetting.SettingSource
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SettingSource");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("SettingSource");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingSource;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets the saved undefined state of the setting.
		/// </summary>
		bool ISetting.SavedUndefined
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SettingSavedUndefined");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("SettingSavedUndefined");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					// Make sure the setting has been loaded
					if (IsSetting && !settingIsLoaded)
						((ISetting)this).Load();

					// A clean setting equals its saved state, so the current Undefined is
					// returned; only a dirty one reports the stored saved flag.
					return settingIsDirty ? settingSavedUndefined : Undefined;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets the saved value of the setting.
		/// </summary>
		[Category("Setting")]
		[Description("The current saved value of the setting")]
		object ISetting.SavedValue
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SettingSavedValue");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("SettingSavedValue");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				// Loaded first, so the saved value reflects persistent media.
				try
				{
					// Make sure the setting has been loaded
					if (IsSetting && !settingIsLoaded)
						((ISetting)this).Load();

					return settingSavedValue;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets the simple name of the setting.
		/// </summary>
		string ISetting.SimpleName
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SimpleName");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("SimpleName");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingSimpleName;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets the type converters used when loading/saving the setting value.
		/// </summary>
		[Category("Setting")]
		[Description("A collection of ISettingTypeConvertible instances that provides special type conversions when loading/saving the setting value")]
		ISettingTypeConvertibleCollection ISetting.TypeConverters
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("TypeConverters");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("TypeConverters");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					// Created on first read, under a reader lock only.
					if (settingTypeConverters == null)
						settingTypeConverters = new SettingTypeConvertibleCollection();

					return settingTypeConverters;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Gets the version of the setting.
		/// </summary>
		[Category("Setting")]
		[Description("The current version of the setting (only major and minor version numbers are used)")]
		Version ISetting.Version
		{
			get
			{
				// Test if parameter is disposed
				if (disposed)
					ObjectDisposed("SettingVersion");

				// Test if this is a setting
				if (settingType == SettingType.None)
					NotSetting("SettingVersion");

				bool			hasWriterLock = false;

				if (synchronized)
					hasWriterLock = AcquireReadLock();

				try
				{
					return settingVersion;
				}
				finally
				{
					if (synchronized)
						ReleaseReadLock(hasWriterLock);
				}
			}
		}

		/// <summary>
		/// Resets the setting value to the default value.
		/// </summary>
		[Category("Setting")]
		[Description("Resets the setting value to the default value")]
		void ISetting.Default()
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Default");

			// Test if this is a setting
			if (settingType == SettingType.None)
				NotSetting("Default");

			// No effect on a setting that is neither loaded nor dirty. A null default makes it
			// undefined; any other default is assigned as a clone when ICloneable.
			if (settingIsLoaded || settingIsDirty)
			{
				object		newValue		= null;
				bool		newUndefined	= defaultValue == null;

				// Copy the default value - cloned if possible
				if (!newUndefined)
				{
					if (defaultValue is ICloneable)
						newValue = ((ICloneable)defaultValue).Clone();
					else
						newValue = defaultValue;
				}

				settingIsLoaded	= false;
				settingIsDirty	= false;

				if (newUndefined)
					Undefined	= true;
				else
					Value		= newValue;

				// The Undefined setter loads an unloaded setting, which can set IsLoaded again. If
				// so, it is cleared once more here and reported.
				if (settingIsLoaded)
				{
					settingIsLoaded = false;

					OnAfterChange(ParameterSettingChange.IsLoaded);
				}
			}
		}

		/// <summary>
		/// Reads the setting value from persistent media.
		/// </summary>
		[Category("Setting")]
		[Description("Reads the setting value from persistent media (if this hasn't already been done)")]
		void ISetting.Load()
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Load");

			// Test if this is a setting
			if (settingType == SettingType.None)
				NotSetting("Load");

			// Prevent recursive loading
			if (settingIsBeingLoaded)
				return;

			// Blocks Load from running inside itself, for example through the Undefined getter,
			// which loads unloaded settings. The flag is reset in finally even when the service
			// throws.
			settingIsBeingLoaded = true;

			try
			{
				// Skipped when already loaded and clean, unless AlwaysSave forces a reload.
				if (settingIsLoaded && !settingIsDirty && !settingAlwaysSave)
					return;

				settingsService.Load(this);

				// After a load the value matches persistent media, so dirty is cleared, and the
				// change is reported only if it was set.
				if (settingIsDirty)
				{
					settingIsDirty = false;

					OnAfterChange(ParameterSettingChange.IsDirty);
				}

				if (!settingIsLoaded)
				{
					settingIsLoaded = true;

					OnAfterChange(ParameterSettingChange.IsLoaded);
				}
			}
			finally
			{
				settingIsBeingLoaded = false;
			}
		}

		/// <summary>
		/// Saves the setting value to persistent media - if necessary.
		/// </summary>
		[Category("Setting")]
		[Description("Saves the setting value to persistent media - if necessary")]
		void ISetting.Save()
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("Save");

			// Test if this is a setting
			if (settingType == SettingType.None)
				NotSetting("Save");

			// Writes only when dirty or when AlwaysSave is set. Afterwards the setting counts as
			// clean and loaded.
			if (!settingIsDirty && !settingAlwaysSave)
				return;

			settingsService.Save(this);

			if (settingIsDirty)
			{
				settingIsDirty = false;

				OnAfterChange(ParameterSettingChange.IsDirty);
			}

			if (!settingIsLoaded)
			{
				settingIsLoaded = true;

				OnAfterChange(ParameterSettingChange.IsLoaded);
			}
		}

		/// <summary>
		/// Saves the setting value to persistent media unconditionally.
		/// </summary>
		void ISetting.SaveForce()
		{
			// Test if parameter is disposed
			if (disposed)
				ObjectDisposed("SaveForce");

			// Test if this is a setting
			if (settingType == SettingType.None)
				NotSetting("SaveForce");

			// Writes whatever the dirty state, then marks the setting clean and loaded.
			settingsService.Save(this);

			if (settingIsDirty)
			{
				settingIsDirty = false;

				OnAfterChange(ParameterSettingChange.IsDirty);
			}

			if (!settingIsLoaded)
			{
				settingIsLoaded = true;

				OnAfterChange(ParameterSettingChange.IsLoaded);
			}
		}

		/// <summary>
		/// Marks the setting value as not having been loaded.
		/// </summary>
		[Category("Setting")]
		[Description("Marks the setting value as not having been loaded from persistent media (value isn't changed)")]
		void ISetting.Unload()
		{
			Unload();
		}

		#endregion

		#region IParameterLockCOM Members

		/// <summary>
		/// Acquires the write lock of the current parameter with a specific timeout - returns 'true' if lock is acquired.
		/// </summary>
		bool IParameterLockCOM.LockTimeSpan(bool writeLock, TimeSpan timeout)
		{
			// COM members carry distinct names and forward to the overloaded Lock and Unlock
			// methods.
			return Lock(writeLock, timeout);
		}

		/// <summary>
		/// Acquires the write lock of the current parameter with a specific timeout (in milliseconds) - returns 'true' if lock is acquired.
		/// </summary>
		bool IParameterLockCOM.LockMs(bool writeLock, int timeoutMs)
		{
			return Lock(writeLock, timeoutMs);
		}

		/// <summary>
		/// Acquires the read lock of the current parameter with a specific timeout - returns 'true' if lock is acquired.
		/// </summary>
		bool IParameterLockCOM.LockReadTimeSpan(TimeSpan timeout)
		{
			return Lock(timeout);
		}

		/// <summary>
		/// Acquires the read lock of the current parameter with a specific timeout (in milliseconds) - returns 'true' if lock is acquired.
		/// </summary>
		bool IParameterLockCOM.LockReadMs(int timeoutMs)
		{
			return Lock(timeoutMs);
		}

		/// <summary>
		/// Acquires the write lock of the current parameter - blocks until the lock is acquired.
		/// </summary>
		void IParameterLockCOM.LockReadWrite(bool writeLock)
		{
			Lock(writeLock);
		}

		/// <summary>
		/// Acquires the read lock of the current parameter - blocks until the lock is acquired.
		/// </summary>
		void IParameterLockCOM.LockRead()
		{
			Lock();
		}

		/// <summary>
		/// Releases read or write lock of the current parameter.
		/// </summary>
		void IParameterLockCOM.UnlockReadWrite(bool writeLock)
		{
			Unlock(writeLock);
		}

		/// <summary>
		/// Releases read lock of the current parameter.
		/// </summary>
		void IParameterLockCOM.UnlockRead()
		{
			Unlock();
		}

		#endregion
	}
}
