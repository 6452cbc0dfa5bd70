/*
 * Keeps localized values in memory for the one UI language the provider currently holds, keyed by
 * assembly full name, context name and component name. Save stores a value only when its language
 * matches the current one. The GetString overloads read values back, and the overloads that take a
 * language refuse any other language. Changing UILanguage normalizes the name to a specific
 * culture and empties the cache, because keys carry no language. Both font lookups report nothing
 * found, and subscribing to or removing handlers from the language-change events locks the
 * instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Globalization;

namespace PRIROLOR.Platform.Utility
{
	[CapabilityAttribute("CanLocalizeCache", true)]
	[CapabilityAttribute("CanLocalizeAutoSave", false)]
	[CapabilityAttribute("CanLocalizeImage", false)]
	[CapabilityAttribute("CanLocalizeMenu", false)]
	[CapabilityAttribute("CanLocalizeString", true)]
	[CapabilityAttribute("CanGenerateUILanguageChange", false)]
	[ClassInterface(ClassInterfaceType.None)]
	[GuidAttribute("2867C540-B7CA-4674-B0DF-9ADDC1A5C4DF")]
	public class CacheLocalizationProvider : ILocalizationProvider, ILocalizationCache, ICapability
	{
		#region public implementations
		#region events
		public event LocalizationUILanguageChangingEventHandler UILanguageChanging
		{
			// Synchronized locks the provider instance, so concurrent subscribe and unsubscribe
			// calls cannot lose a handler while the delegate is combined.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {uiLanguageChanging += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { uiLanguageChanging -= value; }
		}
		public event EventHandler UILanguageChanged
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add { uiLanguageChanged += value; }
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove { uiLanguageChanged -= value; }
			}
		#endregion

		#region properties
		public virtual string Name
		{
			get { return name;}
			set 
			{
				// Only null and empty are rejected; a name made of spaces passes.
				if(value == null || value.Length == 0)
				{
					throw new System.ArgumentException("CacheLocalizationProvider.Name - Name must be non-blank");
				}

				name = value;
			}
		}
		public virtual string Description
		{
			get { return description; }
			set { description = value; }
		}
        public virtual ILocalizationManager LocalizationManager
		{
			get
			{
				return localizationManager;
			}
			set
			{
				localizationManager = value;
                // Assigning a manager adopts its UI language through the UILanguage setter, which
                // clears the cache when that language differs. Assigning null leaves the language
                // as it was.
                if (null != localizationManager)
				{
					UILanguage = localizationManager.UILanguage;
				}
			}
		}
		public virtual string ResourceIdentification
		{
			get
			{
				return null;
			}
			set
			{

			}
		}
		public virtual string UILanguage
		{
			get { return uiLanguage; }
			set 
			{
                // CreateSpecificCulture turns a neutral name into a specific one, for example "fr"
                // into "fr-FR", so the comparison and the stored name use the specific form. An
                // unknown name throws before anything changes.
                var uiCulture = CultureInfo.CreateSpecificCulture(value);
                if (uiLanguage != uiCulture.Name)
				{
                    this.uiCulture = uiCulture;
					uiLanguage = this.uiCulture.Name;
					// Entries carry no language in their key, so keeping them after a switch would
					// return text in the old language.
					Clear();
				}
			}
		}
		public virtual ILocalizableLanguageInfoCollection SupportedUILanguages
		{
			get 
			{
				return null;

			}
		}

		public virtual bool AutoSaveUnknown
		{
			get { return false; }
			set
			{
				throw new System.InvalidOperationException ("CacheLocalizationProvider.AutoSaveUnknown - Cache Localization Provider cannot auto save localized resource values");
			}
		}
		public virtual bool Caching
		{
			get { return true; }
			set {}
		}
		#endregion
		#region methods
		public virtual void Clear()
		{
			this.cache.Clear();
		}
		public virtual bool GetFont(System.Reflection.Assembly assembly, string contextName, string resourceName, out Font font)
		{
			font = null;
			return false;
		}
		public virtual bool GetFont(System.Reflection.Assembly assembly, string contextName, string resourceName, string uiLanguageName, out Font font)
		{
			font = null;
			return false;
		}
		public virtual bool GetString(System.Reflection.Assembly assembly, string contextName, string resourceName, out string localizedResource)
		{
			string k = GetKey(assembly, contextName, resourceName);

			// A missing key yields null from the Hashtable, which becomes a false result. Save
			// accepts any object, so only string values can be read back through this cast.
			localizedResource = (string)this.cache[k];

			return (localizedResource != null);
		}
		public virtual bool GetString(System.Reflection.Assembly assembly, string contextName, string resourceName, string uiLanguageName, out string localizedResource)
		{
			// The match is an exact string comparison against the normalized name, so a neutral
			// name such as "en" does not match a current language of "en-US" and the call returns
			// false.
			if(uiLanguageName != uiLanguage )
			{
				localizedResource = null;

				return false;
			}

			string k = GetKey(assembly, contextName, resourceName);

			localizedResource = (string)this.cache[k];

			return (localizedResource != null);
		}
		public virtual bool GetString(System.Reflection.Assembly assembly, string contextName, string resourceName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
		{
			string k = GetKey(assembly, contextName, resourceName);

			object o = this.cache[k];

			// The default is used only when no entry exists, and the result is false only when
			// both the entry and the default are null. The default-language argument takes no
			// part.
			localizedResource = (o == null) ? defaultValue : (string)o;

			return (localizedResource != null);
		}
		public virtual bool GetString(System.Reflection.Assembly assembly, string contextName, string resourceName, string uiLanguageName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
		{
			if(uiLanguageName != uiLanguage )
			{
				localizedResource = null;

				return false;
			}
			string k = GetKey(assembly, contextName, resourceName);

			object o = this.cache[k];

			localizedResource = (o == null) ? defaultValue : (string)o;

			return (localizedResource != null);
		}

		/// <summary>
		/// Values for any other language are refused with false, so the cache only ever holds the
		/// current language. An existing key is overwritten.
		/// </summary>
		public bool Save(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName, string uiLanguage, object value)
		{
			if (uiLanguage != this.uiLanguage)
			{
				return false;
			}

			string k = GetKey(assembly, contextName, componentName);

			cache[k] = value;
			return true;
		}
		public virtual bool IsCapableOf(string capability)
		{
			return Capability.IsCapableOf(thisType, capability);
		}
		#endregion
		#endregion

		#region constructors
		public CacheLocalizationProvider(ILocalizationManager lm)
		{
			// Initialize runs first so the cache and the current-UI-culture defaults exist. The
			// manager is then stored directly, bypassing the property, so the language stays at
			// the thread's UI culture until LocalizationManager is assigned.
			Initialize();

			this.localizationManager = lm;
		}
		#endregion
		#region protected members
		#region methods
		protected virtual bool OnUILanguageChanging(string newUILanguage)
		{
			// Returns true to let a change proceed, either because nobody subscribes or because no
			// handler set Cancel. A throwing handler is swallowed, and any handlers after it in
			// the chain do not run.
			if (uiLanguageChanging != null)
			{
				LocalizationUILanguageChangingEventArgs e = new LocalizationUILanguageChangingEventArgs(newUILanguage);

				try
				{
					uiLanguageChanging(this, e);
				}
				catch (Exception)
				{
				}
				return !e.Cancel;
			}

			return true;
		}
		protected virtual void OnUILanguageChanged()
		{
			// Handler exceptions are swallowed, so a failing subscriber cannot disrupt the caller.
			try
			{
				if (uiLanguageChanged!=null)
				{
					uiLanguageChanged(this, EventArgs.Empty);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion
		#endregion
		#region private members
		#region functions
		private static string GetKey(Assembly assembly, string contextName, string componentName)
		{
			// Example: an assembly whose full name is F, with context "MainForm" and component
			// "Title", gives the key "F/MainForm/Title". A null assembly throws
			// NullReferenceException.
			return assembly.FullName + "/" + contextName + "/" + componentName;
		}
		#endregion
		#region methods
		private void Initialize()
		{
			localizationManager = null;
			this.name = "Cache Localization Provider";
			this.description = "Cache localization provider";
			// The language starts as the calling thread's current UI culture at construction time.
			this.uiLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
			this.uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
			this.cache = new Hashtable();
		}
		#endregion
		#endregion
		#region data
		/// <summary>
		/// Shared type handle that IsCapableOf passes to the capability check, so every instance
		/// answers the same way.
		/// </summary>
		private static Type thisType = typeof(CacheLocalizationProvider);
		#region privs
		private LocalizationUILanguageChangingEventHandler uiLanguageChanging;
		private EventHandler uiLanguageChanged;
		private string name;
		private string description;
		private ILocalizationManager localizationManager;
		private System.Globalization.CultureInfo uiCulture;
		private string uiLanguage;
		private Hashtable cache;
		#endregion
		#endregion
	}
}
