using System;
using System.Configuration;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider"]/*' />
	[ComVisible(false)]
    public class SettingsProvider : ISettingsProvider
	{
        /// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.settingsService"]/*' />
        private SettingsService settingsService;
		
		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.settingType"]/*' />
        private SettingType settingType;
		
		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.settingSource"]/*' />
        private SettingSource settingSource;
		
		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.storageProviders"]/*' />
        private SettingsStorageProviderCollection storageProviders;

        /// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.inheritedProvider"]/*' />
        private ISettingsProvider inheritedProvider;
        
		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.promotionProvider"]/*' />
        private ISettingsProvider promotionProvider;

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.SettingsProvider.Inherit"]/*' />
		public virtual ISettingsProvider Inherit
        {
            set { inheritedProvider = value; }
            get { return inheritedProvider; }
        }

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.ISettingsProvider.Promote"]/*' />
		public virtual ISettingsProvider Promote
        {
            set { promotionProvider = value; }
            get { return promotionProvider; }
        }

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.ISettingsProvider.StorageProviders"]/*' />
		public virtual ISettingsStorageProviderCollection StorageProviders
        {
            get { return storageProviders; }
        }

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.ISettingsProvider.SettingType"]/*' />
		public virtual SettingType SettingType
        {
			get { return settingType; }
		}

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.ISettingsProvider.SettingSource"]/*' />
		public virtual SettingSource SettingSource
        {
			get { return settingSource; }
		}

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.ISettingsProvider.GetValue2"]/*' />
        public virtual bool GetValue(string fullName, Type type, out object value, out bool undefined, out string unitText)
        {
            // An empty name is rejected here, not passed on, so no backend is ever asked for a
            // blank key.
            if ((fullName == null) || (fullName.Length == 0))
            {
                throw new ArgumentException("SettingsProvider.GetValue - \'fullName\' must not be 'null' or blank");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type", "SettingsProvider.GetValue - \'type\' must not be \'None\'");
            }
           
            //--initialize the return values first
			value = null;
			undefined = false;
			unitText = null;

            //--iterated through all the storage providers
            int count = storageProviders.Count;
            // Backends are tried in collection order, so an earlier readable backend takes
            // precedence over every later one for the same name.
            for (int idx = 0; idx < count; idx++)
            {
                // A backend that is asked but returns false may still have assigned the outs;
                // after a false result they hold what the last backend asked left in them, or the
                // initial values if no backend could read.
                ISettingsStorageProvider p = storageProviders[idx];
                //--if it can read and return a value, we're done
                if ((p.CanRead) && 
					(p.GetValue(fullName, type, out value, out undefined, out unitText)))
                {
                    return true;
                }
            }

            //--otherwise we couldn't find a match and return 'false'
            return false;
        }

		/// <summary>
		/// Per spec, this behaves identically to 
		/// GetValue, except that it deals exclusively with
		/// ISetting objects.  No values are returned by the method,
		/// it simply returns true or false depending on whether the indicated
		/// setting's value is available. It will be set on the setting object.
		/// </summary>
		public virtual bool Load(ISetting setting)
        {
			//--iterated through all the storage providers
			int count = storageProviders.Count;
			// Same precedence as GetValue: the first readable backend that loads the setting ends
			// the search, and later backends are not consulted.
			for (int idx = 0; idx < count; idx++)
			{
				ISettingsStorageProvider p = storageProviders[idx];
				//--if it can read and the setting can be loaded, we're done
				if ((p.CanRead) && 
					(p.Load(setting)))
				{
					return true;
				}
			}

			//--otherwise we couldn't find a match and return 'false'
			return false;
        }

        /// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.ISettingsProvider.Save"]/*' />
        public virtual void Save(ISetting setting)
        {
			//--this iterates through all the providers in order
			int count = storageProviders.Count;
			// Every writable backend receives the setting, not just the first one. An exception
			// from one backend propagates and leaves the later backends unwritten.
			for (int idx = 0; idx < count; idx++)
			{
				ISettingsStorageProvider p = storageProviders[idx];
                //--this does not check the 'Unique' flag on the obj, that is up to the caller
				if (p.CanWrite)
				{
					// Readable-only backends are skipped here, so a value loaded from them is not
					// written back to them.
					p.Save(setting);
				}
            }
        }

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.SettingsProvider"]/*' />
		public SettingsProvider(SettingsService settingsService, 
                                SettingType settingType, 
                                SettingSource settingSource)
        {
            this.Initialize(settingsService, settingType, settingSource);
        }

		/// <include file='doc\SettingsProvider.uex' path='docs/doc[@for="SettingsProvider.Initialize"]/*' />
		private void Initialize(SettingsService settingsService, 
                                SettingType settingType, 
                                SettingSource settingSource)
        {
            if (settingsService == null)
            {
                throw new ArgumentNullException
                    ("settingsService", "SettingsProvider.Initialize - the \'settingsService\' must not be \'null\'");
            }
            // Both values are checked before anything is stored, so a failed check leaves no field
            // assigned.
            SettingsUtil.CheckSingleSettingType("SettingsProvider.Initialize", settingType);
            SettingsUtil.CheckSingleSettingSource("SettingsProvider.Initialize", settingSource);
            
            this.settingsService = settingsService;
            this.settingType = settingType;
            //--default to the SettingType's default source
            if (settingSource == SettingSource.None)
            {
                // The caller may pass SettingSource.None to get the default source for this type;
                // the stored source is never None unless that default is None.
                settingSource = SettingsUtil.GetDefaultSource(settingType);
            }
            this.settingSource = settingSource;
            
            //--create a new list of storage providers
            storageProviders = new SettingsStorageProviderCollection();
            
            // Inherit and Promote start empty and are only set through their properties.
            inheritedProvider = null;
            promotionProvider = null;
        }

	}
}
