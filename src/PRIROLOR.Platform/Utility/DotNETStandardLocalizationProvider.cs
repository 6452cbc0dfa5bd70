/*
 * Looks up localized strings and fonts through standard .NET ResourceManager instances, one per
 * context name, and reports which UI languages have satellite resource assemblies on disk. String
 * requests first map the resource name to a key with unsafe characters replaced. They then fetch
 * that key for the current or a given culture and log hits or misses according to the trace level.
 * Font requests build a "<name>.Font." key, parse the description they find and, when none is
 * found, retry with shorter dotted name prefixes. Supported languages are discovered lazily by
 * scanning the directories in ResourceIdentification and are rebuilt after that property changes,
 * while changing UILanguage raises a cancellable changing event and then a changed event.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Drawing;
using System.Xml.Serialization;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.DotNETExtensions;

namespace PRIROLOR.Platform.Utility
{
    [CapabilityAttribute("CanLocalizeAutoSave", false)]
    [CapabilityAttribute("CanLocalizeCache", false)]
    [CapabilityAttribute("CanLocalizeImage", false)]
    [CapabilityAttribute("CanLocalizeMenu", false)]
    [CapabilityAttribute("CanLocalizeString", true)]
    [CapabilityAttribute("CanGenerateUILanguageChange", false)]
    [ClassInterface(ClassInterfaceType.None)]
    [GuidAttribute("CF1F6ABF-1F19-4143-9DEB-A184E8FCC7DB")]
    public class DotNETStandardLocalizationProvider : ILocalizationProvider, ICapability
    {
        #region public implementations
        #region consts
        /// <summary>
        /// Satellite assemblies are looked for as "&lt;assembly simple name&gt;.resources.dll"
        /// inside each language subdirectory.
        /// </summary>
        public const string ResourcesAssemblyFileExtension = ".resources.dll";
        /// <summary>
        /// Optional per-language XML file next to the satellite assembly; when present, it is read
        /// into the language info.
        /// </summary>
        public const string ExtraLanguageFileExtension = ".language.xml";
        #endregion
        #region events
        public event LocalizationUILanguageChangingEventHandler UILanguageChanging
        {
            // Synchronized locks the instance so concurrent subscription changes do not lose
            // handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.uiLanguageChanging += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.uiLanguageChanging -= value; }
        }
        public event EventHandler UILanguageChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.uiLanguageChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.uiLanguageChanged -= value; }
        }
        #endregion
        #region properties
        public virtual string Name
        {
            get { return this.m_name; }
            set
            {
                if (null == value || value.Length == 0)
                {
                    throw new System.ArgumentException("DotNETStandardLocalizationProvider.Name - Name must be non-blank");
                }

                this.m_name = value;
            }
        }
        public virtual string Description
        {
            get { return this.m_description; }
            set { this.m_description = value; }
        }
        public virtual ILocalizationManager LocalizationManager
        {
            get { return this.m_lm; }
            set
            {
                this.m_lm = value;
                // Assigning a manager adopts its language through the UILanguage setter, which can
                // raise the change events or throw from them. Null leaves the language untouched.
                if (null != this.m_lm)
                {
                    UILanguage = this.m_lm.UILanguage;
                }
            }
        }
        public virtual string ResourceIdentification
        {
            get { return this.m_resourceIdentification; }
            set
            {
                // A new value discards the cached language list so that SupportedUILanguages
                // rescans the new directories. Assigning the same value keeps the list.
                if (this.m_resourceIdentification != value)
                {
                    this.m_resourceIdentification = value;
                    this.m_supportedUILanguages = null;
                }
            }
        }
        public virtual string UILanguage
        {
            get { return this.m_uiLanguage; }
            set
            {
        // The comparison uses the specific culture name, so setting "de" when the language is
        // already "de-DE" does nothing. An unknown name throws before any event is raised.
        var uiCulture = CultureInfo.CreateSpecificCulture(value);
        
        if(this.m_uiLanguage != uiCulture.Name)
        {
          // A true result means a handler cancelled, so the language stays as it was. Handlers
          // receive the raw value rather than the normalized name. A handler exception surfaces
          // here as an InvalidOperationException, with nothing changed.
          if(OnUILanguageChanging(value))
            return;

          this.m_uiCulture = uiCulture;
          this.m_uiLanguage = this.m_uiCulture.Name;

          // Raised only after both fields are updated, so if a handler throws, the new language is
          // already in effect.
          OnUILanguageChanged();
        }
      }
    }
    public virtual ILocalizableLanguageInfoCollection SupportedUILanguages
    {
      get 
      {
        // Built on first read and kept until ResourceIdentification changes. This getter can throw
        // when the manager, its assembly or ResourceIdentification is missing.
        if(null == this.m_supportedUILanguages)
          GetSupportedUILanguages();

        return this.m_supportedUILanguages; 
      }
    }
    public virtual bool AutoSaveUnknown
    {
      get { return false; }
      set 
      {
        throw new System.InvalidOperationException ("DotNETStandardLocalizationProvider.AutoSaveUnknown - .NET standard localization provider cannot save localized resource values");
      }
    }
    public virtual bool Caching
    {
      get { return false; }
      set {}
    }
    #endregion
    #region methods
    /// <summary>
    /// Nothing is cleared: resource managers and fonts stay cached for the life of the provider.
    /// </summary>
    public virtual void Clear()
    {
    }
		public virtual bool GetFont(Assembly assembly, string contextName, string resourceName, out Font font)
		{
			// Passes the current language name, so the same prefix fallback as the explicit
			// overload applies.
			return GetFont(assembly, contextName, resourceName, this.m_uiLanguage, out font);
		}
		public virtual bool GetFont(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out Font font)
		{
			// A neutral name such as "fr" is accepted here, unlike the specific-culture
			// normalization in UILanguage. An invalid name throws before any lookup.
			CultureInfo uiCulture = new CultureInfo(uiLanguageName);

			// Example: "okButton.Label" gives "okButton.Label.Font.", and an empty name gives just
			// "Font.", which is the last fallback key.
			string resourceKey = resourceName + (resourceName.Length > 0 ? "." : "") +  "Font.";

			resourceKey = MapResourceName(resourceKey);

			ResourceManager resManager = GetCreateResourceManager(assembly, contextName);

			// ResourceManager falls back through parent cultures to the neutral resources and
			// returns null only when no level has the key.
			string fontDescription = resManager.GetString(resourceKey, uiCulture);

			if (fontDescription != null)
			{
				// GetCreateFont either builds or reuses a Font, or throws ArgumentException on an
				// unreadable description.
				font = GetCreateFont(fontDescription);

				return (font != null);
			}
			else
			{
				// With no entry, the lookup retries with the last dotted segment removed:
				// "okButton.Label", then "okButton", then "", whose key is "Font.". Once the empty
				// name also fails, the method returns false with a null font.
				int index = resourceName.LastIndexOf('.');

				if (index >= 0)
				{
					return GetFont(assembly, contextName, resourceName.Substring(0, index), uiLanguageName, out font);
				}
				else if (resourceName.Length > 0)
				{
					return GetFont(assembly, contextName, "", uiLanguageName, out font);
				}
			}

			font = null;
			return false;
		}
		public virtual bool GetString(Assembly assembly, string contextName, string resourceName, out string localizedResource)
		{
			// Lookups use the mapped key, so resources must be stored under names whose replaced
			// characters are already underscores.
			resourceName = MapResourceName(resourceName);

			ResourceManager resManager = GetCreateResourceManager(assembly, contextName);

			// Uses the cached current culture rather than the thread's culture, so only UILanguage
			// decides the language.
			localizedResource = resManager.GetString(resourceName, m_uiCulture);

			// Verbose tracing logs every request, while info tracing alone logs only misses.
			if (m_logger.TraceVerbose)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", "DotNETStandardLocalizationProvider.GetString", resourceName, ((localizedResource != null) ? localizedResource : "<Nothing>"));
			}
			else if (localizedResource == null && m_logger.TraceInfo)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '<Nothing>'", "DotNETStandardLocalizationProvider.GetString", resourceName);
			}

			return (localizedResource != null);
		}
		public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out string localizedResource)
		{
			// Any valid culture name works here, independent of UILanguage, and the lookup does
			// not change the current language.
			CultureInfo uiCulture = new CultureInfo(uiLanguageName);

			resourceName = MapResourceName(resourceName);
			ResourceManager resManager = GetCreateResourceManager(assembly, contextName);
			localizedResource = resManager.GetString(resourceName, uiCulture);
			if (m_logger.TraceVerbose)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", "DotNETStandardLocalizationProvider.GetString", resourceName, ((localizedResource != null) ? localizedResource : "<Nothing>"));
			}
			else if (localizedResource == null && m_logger.TraceInfo)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '<Nothing>'", "DotNETStandardLocalizationProvider.GetString", resourceName);
			}

			return (localizedResource != null);
		}
		public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
		{
			resourceName = MapResourceName(resourceName);

			ResourceManager resManager = GetCreateResourceManager(assembly, contextName);

			localizedResource = resManager.GetString(resourceName, m_uiCulture);

			// Info tracing logs only when the default is actually used and is non-null.
			if (m_logger.TraceVerbose)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", "DotNETStandardLocalizationProvider.GetString", resourceName, ((localizedResource != null) ? localizedResource : "<Default>=" + ((defaultValue != null) ? defaultValue : "<Null>")));
			}
			else if (localizedResource == null && defaultValue != null && m_logger.TraceInfo)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '<Default>={2}'", "DotNETStandardLocalizationProvider.GetString", resourceName, defaultValue);
			}

			// The default replaces only a missing resource, and the result is false only when both
			// are null. The default-language argument is not consulted.
			if (localizedResource == null)
			{
				localizedResource = defaultValue;
			}

			return (localizedResource != null);
		}
		public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
		{
			// Same as the overload above but for an explicit culture; an invalid name throws
			// before any lookup.
			CultureInfo uiCulture = new CultureInfo(uiLanguageName);
			resourceName = MapResourceName(resourceName);

			ResourceManager resManager = GetCreateResourceManager(assembly, contextName);

			localizedResource = resManager.GetString(resourceName, uiCulture);

			if (m_logger.TraceVerbose)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", "DotNETStandardLocalizationProvider.GetString", resourceName, ((localizedResource != null) ? localizedResource : "<Default>=" + ((defaultValue != null) ? defaultValue : "<Null>")));
			}
			else if (localizedResource == null && defaultValue != null && m_logger.TraceInfo)
			{
				m_logger.Log("{0} - requested string resource: '{1}', got: '<Default>={2}'", "DotNETStandardLocalizationProvider.GetString", resourceName, defaultValue);
			}

			if (localizedResource == null)
			{
				localizedResource = defaultValue;
			}

			return (localizedResource != null);
		}

		public virtual bool IsCapableOf(string capability)
		{
			// Answers from the static type handle, so every instance reports the same
			// capabilities.
			return Capability.IsCapableOf(m_thisType, capability);
		}
		#endregion
		#region constructors
		public DotNETStandardLocalizationProvider(ILocalizationManager lm)
		{
			Initialize();

			// Stored directly, bypassing the property, so no change events fire during
			// construction. The language stays at the current UI culture until LocalizationManager
			// is assigned.
			this.m_lm = lm;
		}
		#endregion
		#endregion
		#region protected members
		#region methods
		protected virtual bool OnUILanguageChanging(string newUILanguage)
		{
			// Copying the delegate to a local keeps a concurrent unsubscribe from nulling the
			// field between the check and the call.
			LocalizationUILanguageChangingEventHandler eventHandlers = this.uiLanguageChanging;

			if (null != eventHandlers)
			{
				LocalizationUILanguageChangingEventArgs e = new LocalizationUILanguageChangingEventArgs(newUILanguage);

				try
				{
					eventHandlers(this, e);
				}
				catch (Exception ex)
				{
					if (m_logger.TraceError)
					{
						m_logger.Log("{0} - error received from event handler\r\n{1}", "DotNETStandardLocalizationProvider.OnUILanguageChanging", LocalizationErrorUtility.GetCompleteExceptionAndStackTraceMessage(ex, "    "));
					}

					// Wrapping and rethrowing means a failing handler aborts the language change
					// in the UILanguage setter.
					throw new InvalidOperationException(string.Format("{0} - Error invoking event handlers", "DotNETStandardLocalizationProvider.OnUILanguageChanging"), ex);
				}
				// Returns true when cancelled and false when there are no handlers, which is the
				// sense the UILanguage setter tests for.
				return e.Cancel;
			}
			return false;
		}
		protected virtual void OnUILanguageChanged()
		{
			EventHandler eventHandlers = this.uiLanguageChanged;

			if (null != eventHandlers)
			{
				try
				{
					eventHandlers(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					if (m_logger.TraceError)
					{
						m_logger.Log("{0} - error received from event handler\r\n{1}", "DotNETStandardLocalizationProvider.OnUILanguageChanging", LocalizationErrorUtility.GetCompleteExceptionAndStackTraceMessage(ex, "    "));
					}

					// Rethrown after the language has already changed, so the caller sees an
					// exception even though the switch took effect.
					throw new InvalidOperationException(string.Format("{0} - Error invoking event handlers", "DotNETStandardLocalizationProvider.OnUILanguageChanging"), ex);
				}
			}
		}
		#endregion
		#endregion
		#region private members
		#region functions
		private System.Drawing.Font GetCreateFont(string fontDescription)
		{
			if (fontDescription == null)
			{
				throw new ArgumentNullException("fontDescription", "DotNETStandardLocalizationProvider.GetCreateFont - the font description must not be 'null'");
			}

			// Fonts are cached by the exact description text, so every caller asking with that
			// text gets the same Font instance. Descriptions that differ only in spacing or case
			// create separate fonts.
			System.Drawing.Font retVal = (System.Drawing.Font)m_fonts[fontDescription];

			if (null == retVal)
			{
				// Example: "Arial, 9 pt, Bold, Italic" gives face "Arial", size 9 and style
				// Bold|Italic. Any part that is not a style word is read as the size, and a later
				// size part overrides an earlier one.
				string[] properties = fontDescription.Trim().Split(new char[] { ',' });

				if (0 == properties.Length)
				{
					throw new System.ArgumentException(string.Format("DotNETStandardLocalizationProvider.GetCreateFont - invalid font description: '{0}'", fontDescription));
				}

				string fontFace = properties[0].Trim();
				// Defaults when the description names only a face: regular style at 10 points.
				FontStyle fontStyle = 0;
				float fontSize = 10.0F;

				for (int i = 1; i < properties.Length; i++)
				{
					string prop = properties[i].Trim();

					// Style words match in any letter case because of the invariant upper-casing.
					switch (prop.ToUpper(CultureInfo.InvariantCulture))
					{
						case "BOLD":
							fontStyle |= FontStyle.Bold;
							break;
						case "ITALIC":
							fontStyle |= FontStyle.Italic;
							break;
						case "STRIKEOUT":
							fontStyle |= FontStyle.Strikeout;
							break;
						case "UNDERLINE":
							fontStyle |= FontStyle.Underline;
							break;
						default:
							try
							{
								// in case the size is followed by other text
								int j = prop.IndexOf(' ');
								// Only the text before the first space is parsed, so "9 pt" reads
								// as 9, but "9pt" fails to parse and ends in an ArgumentException.
								if (j > 0)
								{
									prop = prop.Substring(0, j);
								}

								// The invariant culture fixes the decimal separator as '.', so
								// "8.25" is 8.25 whatever the current culture.
								fontSize = float.Parse(prop, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture);
							}
							catch (Exception ex)
							{
								throw new System.ArgumentException(string.Format("DotNETStandardLocalizationProvider.GetCreateFont - invalid font size in font description: '{0}' - error: {1}", fontDescription, ex.Message), ex);
							}
							break;
					}
				}

				retVal = new Font(fontFace, fontSize, fontStyle);

				m_fonts.Add(fontDescription, retVal);
			}

			return retVal;
		}
		private ResourceManager GetCreateResourceManager(Assembly assembly, string contextName)
		{
			ResourceManager resManager = null;

			// Managers are cached by context name only. The assembly argument is used only when a
			// context is first seen, so later calls with another assembly get the first one's
			// manager.
			if (!m_resourceManagers.TryGetValue(contextName, out resManager))
			{
				resManager = new ResourceManager(contextName, assembly);

				m_resourceManagers.Add(contextName, resManager);
			}

			return resManager;
		}
		private void GetSupportedUILanguages()
		{
			// Discovery needs the manager's assembly to know the satellite file name, and at least
			// one directory to scan.
			if (null == m_lm)
			{
				LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as 'LocalizationManager' is 'null'",
					"DotNETStandardLocalizationProvider.GetSupportedUILanguages");
			}
			if (null == m_resourceIdentification || m_resourceIdentification.Length == 0)
			{
				LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as 'ResourceIdentification' is 'null' or blank",
					"DotNETStandardLocalizationProvider.GetSupportedUILanguages");
			}

			Assembly as1 = m_lm.Assembly;

			if (null == as1)
			{
				throw new System.InvalidOperationException("DotNETStandardLocalizationProvider.GetSupportedUILanguages - cannot retrieve list of supported UI languages, as the 'assembly' retrieved from the 'LocalizationManager' is 'null'");
			}

			// Example: an assembly named "MyApp" makes the scan look for "MyApp.resources.dll" and
			// "MyApp.language.xml".
			string assemblyName = as1.GetName().Name;
			string resourcesAssemblyFile = assemblyName + ResourcesAssemblyFileExtension;
			string extraLanguageFile = assemblyName + ExtraLanguageFileExtension;

			LocalizableLanguageInfoCollection supportedLanguages = new LocalizableLanguageInfoCollection();
			// ResourceIdentification may list several directories separated by ';'. An empty entry
			// fails Directory.Exists and is skipped.
			string[] resourcePaths = m_resourceIdentification.Split(new char[] { ';' });

			foreach (string resourcePath in resourcePaths)
			{
				string resourcePathWork = resourcePath;

				// Any number of trailing directory separator characters are removed before the
				// existence check.
				while (resourcePathWork.Length > 0 && resourcePathWork[resourcePathWork.Length - 1] == Path.DirectorySeparatorChar)
				{
					resourcePathWork = resourcePathWork.Substring(0, resourcePathWork.Length - 1);
				}

				if (Directory.Exists(resourcePathWork))
				{
					// Each immediate subdirectory is a candidate language folder, and it counts
					// only when it holds the satellite assembly.
					string[] dirs = Directory.GetDirectories(resourcePathWork);
					int dirCount = dirs.Length;

					for (int i = 0; i < dirCount; i++)
					{
						string dirName = dirs[i];
						string resourcesFilePath = Path.Combine(dirName, resourcesAssemblyFile);

						if (File.Exists(resourcesFilePath))
						{
							// The name should have the language, the native name should be the same
							//  if the 'NativeName' property on the registered culture isn't supported
							string uiLanguageName = Path.GetFileNameWithoutExtension(dirName);
							// The folder's own name is taken as the language name, for example
							// "fr-FR".
							CultureInfo culture = null;
							ILocalizableLanguageInfo languageInfo = new LocalizableLanguageInfo();

							languageInfo.Name = uiLanguageName;

							try
							{
								// An invalid folder name throws ArgumentException, which is
								// logged. The culture then stays null and the folder is left out
								// of the list.
								culture = CultureInfo.CreateSpecificCulture(uiLanguageName);

								// Setup the 'NativeName'
								string s = culture.NativeName;

								// The first character is upper-cased with the language's own
								// rules, so "français (France)" becomes "Français (France)". The
								// simple name drops everything from " (" onward, giving
								// "Français".
								s = s.Substring(0, 1);
								s = s.ToUpper(culture);

								if (culture.NativeName.Length > 1)
								{
									s += culture.NativeName.Substring(1);
								}

								languageInfo.NativeName = s;

								// Setup the simple 'NativeName'
								int index = s.IndexOf(" (");

								if (index >= 0)
								{
									languageInfo.SimpleNativeName = s.Substring(0, index);
								}
								else
								{
									languageInfo.SimpleNativeName = s;
								}
							}
							catch (ArgumentException)
							{
								// Just ignore when this throws...
								if (m_logger.TraceError)
								{
									m_logger.Log("{0} - Language: '{1}' isn't a valid language name", "DotNETStandardLocalizationProvider.GetSupportedUILanguages", uiLanguageName);
								}
							}

							// Should we try to deserialize the extra info, or use default information?
							if (null != culture)
							{
								string extraLanguageFilePath = Path.Combine(dirName, extraLanguageFile);

								if (File.Exists(extraLanguageFilePath))
								{
									// Values from the XML file are loaded into the language info
									// and may replace the names set above.
									languageInfo.ReadXml(extraLanguageFilePath);
								}
								else if (m_logger.TraceInfo)
								{
									m_logger.Log("{0} - no '{1}' file exists for language: '{2}'", "DotNETStandardLocalizationProvider.GetSupportedUILanguages", ExtraLanguageFileExtension, uiLanguageName);
								}

								// When several scanned directories hold the same language name,
								// the first one found is kept and the later ones are dropped.
								ILocalizableLanguageInfo li = null;

								foreach (ILocalizableLanguageInfo li1 in supportedLanguages)
								{
									if (li1.Name == languageInfo.Name)
									{
										li = li1;
										break;
									}
								}

								if (null == li)
								{
									supportedLanguages.Add(languageInfo);
								}
							}
						}
					}
				}
			}

			// Assigned only after the full scan, so a failure partway leaves the field null and
			// the next read scans again.
			m_supportedUILanguages = supportedLanguages;
		}
		private void Initialize()
		{
			this.m_lm = null;
			this.m_name = ".NET Standard Localization Provider";
			this.m_description = ".NET resource assembly based localization provider";
			this.m_uiLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
			this.m_uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
			this.m_resourceManagers = new Dictionary<string, ResourceManager>();
			this.m_resources = new Dictionary<string, Dictionary<string, string>>();
			this.m_fonts = new Hashtable();
			this.m_supportedUILanguages = null;
			// Scanning starts from the ApplicationBase reported by the DotNETExtensions AppDomain
			// wrapper until ResourceIdentification is set.
			this.m_resourceIdentification = DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
		}
		private string MapResourceName(string resourceName)
		{
			// Each listed character becomes '_', so "Save As: *" maps to "Save_As___". Distinct
			// names such as "a/b" and "a:b" can therefore share one key.
			StringBuilder sb = new StringBuilder(resourceName);
			//space
			sb.Replace(' ', '_');
			//slash
			sb.Replace('/', '_');
			//backslash
			sb.Replace('\\', '_');
			//colon
			sb.Replace(':', '_');
			//semicolon
			sb.Replace(';', '_');
			//star
			sb.Replace('*', '_');
			//question mark
			sb.Replace('?', '_');
			//less than
			sb.Replace('<', '_');
			//great than
			sb.Replace('>', '_');
			//ampersand
			sb.Replace('&', '_');
			//pipe
			sb.Replace('|', '_');
			//quote
			sb.Replace('\"', '_');
			// Left Brace
			sb.Replace('{', '_');
			//Right Brace
			sb.Replace('}', '_');
			// hash symbol
			sb.Replace('#', '_');

			return sb.ToString();
		}
		#endregion
		#endregion
		#region data
		#region gs savvy
		/// <summary>
		/// Static, so all instances share one logger and its trace levels.
		/// </summary>
		private static Logger m_logger = Logger.Create(typeof(DotNETStandardLocalizationProvider));
		#endregion
		private static Type m_thisType = typeof(DotNETStandardLocalizationProvider);
		#region privs
		private LocalizationUILanguageChangingEventHandler uiLanguageChanging;
		private EventHandler uiLanguageChanged;
		private string m_name;
		private string m_description;
		private ILocalizationManager m_lm;
		private CultureInfo m_uiCulture;
		private string m_uiLanguage;
		private Dictionary<string, ResourceManager> m_resourceManagers;
		private Dictionary<string, Dictionary<string, string>> m_resources;
		private Hashtable m_fonts;
		private ILocalizableLanguageInfoCollection m_supportedUILanguages;
		private string m_resourceIdentification; //for explicit update
		#endregion
		#endregion
	}
}
