using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Thread = System.Threading.Thread;
using System.Windows.Forms;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Utility {
    /// <summary>
    /// Provides high-level functionality for the localization of user interface parts
    /// of an application or of resources of managed assemblies.<br />
    /// Typically, there is one instance of this class for an application or
    /// for a subsystem or component or assembly of the application (e.g. DLL).
    /// There should be at least one instance of this class for an application
    /// (special case: if an DLL has all default localization resources / resource bundles,
    /// this instance can be the same as the one used for the application; this, however,
    /// may complicate setting / changing the preferred/initial UI language).
    /// It (they) must be initialized with the <see cref="PRIROLOR.Platform.Utility.ILocalizationProvider" /> object(s)
    /// which provide the localization functionality for a managed runtime environment (e.g. .NET),
    /// for a component environment, user interface framework, database etc.
    /// <para>
    /// In most cases, instances of this class are created or initialized
    /// declaratively. This means that the needed code is added by the (Windows Forms)
    /// development environment, usually intermixed with user code.
    /// </para>
    /// <para>
    /// The <see cref="PRIROLOR.Platform.Utility.ILocalizationProvider" /> Interface provides
    /// the lookup of localizations; this class adds localization caching and automatic
    /// localization of individual objects of user interface components of an application.
    /// </para>
    /// </summary>
    [
        Guid("9A2A2CB7-D204-4182-BE9C-5AC4A7A7E346"),
        ClassInterface(ClassInterfaceType.None)
    ]
    public class LocalizationManager : ILocalizationManager, IDisposable {
        private LocalizationUILanguageChangingEventHandler m_loalizationUILanguageChanging;
        private EventHandler m_loalizationUILanguageChanged;

        // thread local storage
        private const string PropertyParentName = "Parent";
        private const string PropertyTagName = "Tag";
        private const string TLSNameSuspendAutoLocalizationCount = "AutoLocalizationSuspendCount";
        private const string TLSNameLocalizedObjects = "LocalizedObjects";
        private const string TLSNameLocalizedComponentList = "LocalizedComponentList";
        private static LocalDataStoreSlot tlsSuspendAutoLocalizationCount;
        private static LocalDataStoreSlot tlsLocalizedObjects;
        private static LocalDataStoreSlot tlsLocalizedComponentList;

        private static long queryPerformancefrequency = 0;
        static readonly Type typeLocalizableAttribute;
        static readonly Type typeControl;
        static readonly Type typeString;
        static Logger logger;

        /// <summary>
        /// static constructor; performs global intialization for this class
        /// </summary>
        static LocalizationManager() {
            // AllocateNamedDataSlot throws if a slot with the same name already exists in the
            // AppDomain, so these names must not be allocated anywhere else. The slots are static:
            // the data in them is per thread, not per manager.
            tlsSuspendAutoLocalizationCount = Thread.AllocateNamedDataSlot(TLSNameSuspendAutoLocalizationCount);
            tlsLocalizedObjects = Thread.AllocateNamedDataSlot(TLSNameLocalizedObjects);
            tlsLocalizedComponentList = Thread.AllocateNamedDataSlot(TLSNameLocalizedComponentList);
            // Ticks per second of the performance counter. It converts the counter difference in
            // PerformAutoLocalizationObjects into seconds.
            Time.QueryPerformanceFrequency(ref LocalizationManager.queryPerformancefrequency);
            typeLocalizableAttribute = typeof(LocalizableAttribute);
            typeControl = typeof(Control);
            typeString = typeof(string);
            logger = Logger.Create(typeof(LocalizationManager));
        }

        private string name;
        private string applicationName;
        private Hashtable autoLocalizeDictionary;
        private bool autoLocalizeObjects;
        private Assembly defaultAssembly;
        private string defaultContextName;
        private LocalizationProviderCollection localizationProviders;
        private int countLocalizationProviders;
        private ILocalizationProvider[] localizationProvidersArray;
        private bool existLocalizationCaches;

        private string fallbackUILanguage;
        private string uiLanguage;

        private bool parentOverride;
        private bool followingParent;
        private ILocalizationManager parentLocalizationManager;
        private ILocalizationManagerCollection childLocalizationManagers;

        private LocalizedComponentInfoList localizationContext;

        #region Construction, Initialization and Finalization

        /// <summary>
        /// constructor
        /// </summary>
        public LocalizationManager() {
            // The name and the default context start as the application name. The UI language
            // starts as the thread's UI culture at construction time.
            this.applicationName = DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationName;
            this.name = applicationName;

            autoLocalizeDictionary = new Hashtable();
            autoLocalizeObjects = false;
            this.defaultAssembly = null; // =... at runtime
            this.defaultContextName = applicationName;
            SuspendAutoLocalizationCount = 0;

            this.fallbackUILanguage = null;
            this.uiLanguage = CultureInfo.CurrentUICulture.Name;

            parentOverride = false;
            parentLocalizationManager = null;
            childLocalizationManagers = new LocalizationManagerCollection();

            localizationProviders = new LocalizationProviderCollection();

            existLocalizationCaches = false;

            countLocalizationProviders = 0;
            localizationProvidersArray = null;

            // Registers with LocalizationFactory; only Dispose removes the registration again.
            LocalizationFactory.LocalizationManagers.Add(this);
            LocalizationFactory.LocalizedComponents.CollectionChanged += LocalizedComponents_CollectionChanged;
            localizationProviders.Changed += LocalizationProviders_Changed;
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name"></param>
        public LocalizationManager(string name)
            : this() {
            if (name == null || name.Length == 0)
                throw new ArgumentNullException("name", "LocalizationManager constructor - 'name' must not be 'null' or blank");
            this.name = name;
        }
        /// <summary>
        /// finalizer
        /// </summary>
        ~LocalizationManager() { Dispose(false); }

        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose() { GC.SuppressFinalize(this); Dispose(true); }
        /// <summary>
        /// disposes this object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            // Undoes the constructor's registration with LocalizationFactory and detaches from the
            // parent. The finalizer path does nothing.
            if (disposing) {
                localizationProviders.Changed -= this.LocalizationProviders_Changed;
                Parent = null;
                LocalizationFactory.LocalizedComponents.CollectionChanged -= this.LocalizedComponents_CollectionChanged;
                LocalizationFactory.LocalizationManagers.Remove(this);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// raised before the UILanguage changes; the handler can wants to cancel the UILanguage changing
        /// </summary>
        public virtual event LocalizationUILanguageChangingEventHandler UILanguageChanging {
            // Synchronized locks this instance during add and remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_loalizationUILanguageChanging += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_loalizationUILanguageChanging -= value; }
        }
        /// <summary>
        /// raised after the UILanguage changed
        /// </summary>
        public virtual event EventHandler UILanguageChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_loalizationUILanguageChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_loalizationUILanguageChanged -= value; }
        }

        /// <summary>
        /// the tag / name of this LocalizationManager
        /// </summary>
        public virtual string Name { get { return name; } }

        /// <summary>
        /// name of the application
        /// </summary>
        public string ApplicationName { get { return this.applicationName; } set { this.applicationName = value; } }
        /// <summary>
        /// the localization provider's assemblys
        /// </summary>
        public Assembly Assembly { get { return this.defaultAssembly; } set { defaultAssembly = value; } }
        /// <summary>
        /// the localizations * default * contexts / namespace of this LocalizationManager
        /// </summary>
        public string ContextName { get { return this.defaultContextName; } set { this.defaultContextName = value; } }

        /// <summary>
        /// get's or sets the parent of this LocalizationManager
        /// <b>Note:</b> a parent cannot be a child of its children
        /// </summary>
        public virtual ILocalizationManager Parent {
            get { return this.parentLocalizationManager; }
            set {
                // Compared by reference. The old parent is detached from its Children and its
                // UILanguageChanged before the new one is attached.
                if ((object)this.parentLocalizationManager == (object)value)
                    return;
                if (this.parentLocalizationManager != null) {
                    this.parentLocalizationManager.Children.Remove(this);
                    this.parentLocalizationManager.UILanguageChanged -= ParentLocalizationManager_UILanguageChanged;
                }
                this.parentLocalizationManager = value;
                if (this.parentLocalizationManager != null) {
                    this.parentLocalizationManager.Children.Add(this);
                    this.parentLocalizationManager.UILanguageChanged += ParentLocalizationManager_UILanguageChanged;
                }
            }
        }
        /// <summary>
        /// get or set whether or not the ParentLocalizationManager should be used first
        /// </summary>
        public virtual bool ParentOverride { get { return this.parentOverride; } set { this.parentOverride = value; } }
        /// <summary>
        /// get's a list of child LocalizationManagers
        /// </summary>
        public virtual ILocalizationManagerCollection Children { get { return this.childLocalizationManagers; } }

        /// <summary>
        /// gets the default UI language;
        /// null: no default language specified
        /// </summary>
        public virtual string DefaultUILanguage { get { return null; } }
        /// <summary>
        /// get's or sets the fallback UI language;
        /// null: no fallback language
        /// </summary>
        public virtual string FallbackUILanguage {
            // Normalized like UILanguage, so "fr" is stored as "fr-FR" and an unknown name throws.
            // null turns the fallback pass off.
            get { return fallbackUILanguage; }
            set {
                if (fallbackUILanguage == value)
                    return;
                if (value == null) {
                    fallbackUILanguage = null;
                    return;
                }
                CultureInfo ci = CultureInfo.CreateSpecificCulture(value);
                fallbackUILanguage = ci.Name;
            }
        }

        /// <summary>
        /// get's or sets the current UI language
        /// </summary>
        public virtual string UILanguage {
            get { return uiLanguage; }
            set {
                // Two checks run: the raw value first, then the normalized culture name. So
                // setting "de" while "de-DE" is current changes nothing. CreateSpecificCulture
                // maps a neutral name to a specific culture ("de" to "de-DE") and throws for null
                // or unknown names.
                if (uiLanguage == value)
                    return;
                CultureInfo ci = CultureInfo.CreateSpecificCulture(value);
                string name = ci.Name;
                if (uiLanguage == name)
                    return;
                // A handler can cancel. Then nothing changes, the providers included.
                if (!OnUILanguageChanging(name))
                    return;
                // Order matters here. The field and every provider get the new language before
                // auto-localized objects are refreshed, so the refresh reads texts for the new
                // language. UILanguageChanged is raised only after the refresh.
                uiLanguage = name;
                for (int i = localizationProviders.Count, index = 0; index < i; index += 1) {
                    localizationProviders[index].UILanguage = name;
                }
                PerformAutoLocalizationObjects();
                OnUILanguageChanged();

                // Pushes the language up to the parent. The parent then raises UILanguageChanged,
                // which this manager also handles. ParentLocalizationManager_UILanguageChanged
                // returns at once because the language already matches, which keeps the two from
                // setting each other in a loop.
                if (parentLocalizationManager != null && !followingParent)
                    parentLocalizationManager.UILanguage = name;
            }
        }

        /// <summary>
        /// gets the user's default UI language
        /// </summary>
        public virtual string UserDefaultUILanguage { get { return null; } }
        /// <summary>
        /// gets a list of all UI languages supported by this LocalizationManager and by the
        /// LocalizationProviders aggregated by the LocalizationManager
        /// </summary>
        public virtual ILocalizableLanguageInfoCollection SupportedUILanguages {
            // A union over all providers by language name; on duplicates the first provider's
            // entry is kept. Built anew on each read. Returns null rather than an empty collection
            // when there are no providers or no languages.
            get {
                if (this.localizationProvidersArray == null)
                    return null;
                int count = localizationProvidersArray.Length;
                if (count == 0)
                    return null;
                ILocalizableLanguageInfoCollection collection = new LocalizableLanguageInfoCollection();
                for (int index = 0; index < count; index += 1) {
                    ILocalizableLanguageInfoCollection cl = localizationProvidersArray[index].SupportedUILanguages;
                    if (cl != null && cl.Count != 0) {
                        for (int li = cl.Count, lindex = 0; lindex < li; lindex += 1) {
                            ILocalizableLanguageInfo item = cl[lindex];
                            if (collection[item.Name] == null)
                                collection.Add(item);
                        }
                    }
                }
                return (collection.Count > 0 ? collection : null);
            }
        }

        /// <summary>
        /// gets or sets whether or not objects that have been localized are automatically re-localized
        /// when the current UI language changes
        /// </summary>
        public virtual bool AutoLocalizeObjects { get { return autoLocalizeObjects; } set { autoLocalizeObjects = value; if (!value) autoLocalizeDictionary.Clear(); } }

        /// <summary>
        /// gets or sets whether or not localizations which don't yet exist
        /// for the current UI language are persisted automatically to the storage
        /// </summary>
        public virtual bool AutoSaveUnknown {
            // True as soon as any provider has it on.
            get {
                foreach (ILocalizationProvider provider in localizationProviders) {
                    if (provider.AutoSaveUnknown)
                        return true;
                }
                return false;
            }
            set {
                foreach (ILocalizationProvider provider in localizationProviders) {
                    // A provider that rejects the setting is skipped while the others are still
                    // set, so providers can end up with different settings.
                    try { provider.AutoSaveUnknown = value; }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// gets or sets whether or not the caching is enabled
        /// </summary>
        public virtual bool EnableCaching { get { return false; } set {} }

        #endregion

        #region Localization

        /// <summary>
        /// Localization Providers
        /// </summary>
        public virtual LocalizationProviderCollection LocalizationProviders { get { return localizationProviders; } }

        /// <summary>
        /// clears / flushes internal data immediately used for localization;
        /// this function is often called by a LocalizationProvider
        /// </summary>
        public void Clear() { }

        /// <summary>
        /// creates a localization context for multiple localize/getstring issues with different objects
        /// for the same localizationmanager at the same time. It's like a content variable, a so
        /// a intermediate storage for the relation between the object, their basename for each
        /// object during the process of localization. Best used for GUI components. Also used for
        /// the localization of a parent, as follows: create context with name of the child gui;
        /// iterate over all childs, localize this; at the end localize the parent gui.
        /// </summary>
        /// <param name="componentName"></param>
        /// <returns></returns>
        public virtual ILocalizationContext CreateContext(string componentName) {
            return new LocalizationContext(this, componentName, new LocalizedComponentInfoList(LocalizedComponentList));
        }

        #region GetFont

        /// <summary>
        /// gets the font identified by the 'name' argument;
        /// must not return 'null'
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual Font GetFont(string name) {
            return GetFont(this.defaultAssembly, defaultContextName, name);
        }
        /// <summary>
        /// gets the font specified by the 'assembly' and 'name' arguments;
        /// must not return 'null'
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual Font GetFont(Assembly assembly, string name) {
            return GetFont(assembly, defaultContextName, name);
        }
        /// <summary>
        /// gets the font specified by the 'assembly', 'contextName' and 'name' arguments;
        /// must not return 'null'
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual Font GetFont(Assembly assembly, string contextName, string name) {
            Font font = null;
            // Lookup order: the parent first, but only with ParentOverride; then each provider for
            // the current language; then each provider for the fallback language; then the parent
            // when not overriding. The parent is asked through GetFont(name), so it uses its own
            // Assembly and ContextName rather than these arguments. Returns null when nothing
            // matches.
            if (parentOverride && parentLocalizationManager != null) {
                font = this.parentLocalizationManager.GetFont(name);
                if (font != null)
                    return font;
            }
            for (int index = 0; index < countLocalizationProviders; index += 1) {
                if (localizationProvidersArray[index].GetFont(assembly, contextName, name, out font))
                    return font;
            }
            // The fallback pass runs only when a fallback is set and differs from the current
            // language; otherwise it would repeat the first pass. Within each pass, providers are
            // asked in list order and the first hit wins.
            if (fallbackUILanguage != null && uiLanguage != fallbackUILanguage) {
                for (int index = 0; index < countLocalizationProviders; index += 1) {
                    if (localizationProvidersArray[index].GetFont(assembly, contextName, name, fallbackUILanguage, out font))
                        return font;
                }
            }
            if (!parentOverride && parentLocalizationManager != null) {
                font = this.parentLocalizationManager.GetFont(name);
                if (font != null)
                    return font;
            }
            return null;
        }
        /// <summary>
        /// gets the font corresponding to the 'name' and 'baseComponentName' arguments
        /// </summary>
        /// <param name="component" >
        /// component (container) to be localized
        /// </param>
        /// <param name="baseComponentName" >
        /// base name (key) for localizing of component (container); usually use
        /// ILocalizationContext.GetParentComponentName()
        /// </param>
        /// <param name="name" >
        /// name for object to be localized, in a hierarchical levels separated by '.' and prefixed with
        /// baseComponentName; see description of method 'LocalizeComponent' for more examples;
        /// must not be null or blank string;
        /// must begin with 'baseComponentName' as prefix
        /// </param>
        /// <returns>
        /// object; 'null' if the component's localization resources don't contain the specified object
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// if 'component' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'baseComponentName' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'name' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// if 'name' doesn't begin with 'baseComponentName' as prefix
        /// </exception>
        public virtual Font GetFont(object component, string baseComponentName, string name) {
            return GetFont(component, baseComponentName, defaultAssembly, defaultContextName, name);
        }
        /// <summary>
        /// gets the font corresponding to the 'name' and 'baseComponentName' arguments
        /// </summary>
        /// <param name="component" >
        /// component (container) to be localized
        /// </param>
        /// <param name="baseComponentName" >
        /// base name (key) for localizing of component (container); usually use
        /// ILocalizationContext.GetParentComponentName()
        /// </param>
        /// <param name="assembly" >
        /// assembly containing the resources
        /// </param>
        /// <param name="contextName" >
        /// name of the resourcestream within the assembly
        /// </param>
        /// <param name="name" >
        /// name for object to be localized, in a hierarchical levels separated by '.' and prefixed with
        /// baseComponentName; see description of method 'LocalizeComponent' for more examples;
        /// must not be null or blank string;
        /// must begin with 'baseComponentName' as prefix
        /// </param>
        /// <returns>
        /// object; 'null' if the component's localization resources don't contain the specified object
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// if 'component' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'baseComponentName' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'assembly' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'name' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// if 'name' doesn't begin with 'baseComponentName' as prefix
        /// </exception>
        public virtual Font GetFont(object component, string baseComponentName, Assembly assembly, string contextName, string name) {
            if (component == null)
                LocalizationErrorUtility.ThrowNullArgument("component", "LocalizationManager.GetFont");
            if (baseComponentName == null)
                LocalizationErrorUtility.ThrowNullArgument("baseComponentName","LocalizationManager.GetFont");
            if (assembly == null)
                LocalizationErrorUtility.ThrowNullArgument("assembly","LocalizationManager.GetFont");
            if (name == null)
                LocalizationErrorUtility.ThrowNullArgument("name", "LocalizationManager.GetFont");

            if (name.IndexOf(baseComponentName) != 0)
                LocalizationErrorUtility.ThrowArgument("name", "{0} - The 'name' argument (value: '{1}') must have 'baseComponentName' (value: '{2}') as prefix", "LocalizationManager.GetFont", name, baseComponentName);

            LocalizedComponentInfoList list = LocalizedComponentList;
            ILocalizedComponent localizedComponent = LocalizationFactory.LocalizedComponents[component];
            LocalizedComponentInfo localizedInfo = null;
            if (localizedComponent != null) {
                localizedInfo = new LocalizedComponentInfo(localizedComponent, baseComponentName);
                list.Push(localizedInfo);
            }
            Font font = null;
            try {
                if (parentOverride && parentLocalizationManager != null) {
                    font = this.parentLocalizationManager.GetFont(name);
                    if (font != null)
                        return font;
                }
                int index;
                for (index = 0; index < countLocalizationProviders; index += 1) {
                    if (localizationProvidersArray[index].GetFont(assembly, contextName, name, out font))
                        return font;
                }
                if (fallbackUILanguage != null && uiLanguage != fallbackUILanguage) {
                    for (index = 0; index < countLocalizationProviders; index += 1) {
                        if (localizationProvidersArray[index].GetFont(assembly, contextName, name, fallbackUILanguage, out font))
                            return font;
                    }
                }
                if (!parentOverride && parentLocalizationManager != null) {
                    font = this.parentLocalizationManager.GetFont(name);
                    if (font != null)
                        return font;
                }
                // Component fallback only when this call pushed a component; otherwise the result
                // is null.
                if (localizedInfo != null) {
                    return list.GetFont(name);
                }
            }
            finally {
                if (localizedInfo != null) {
                    list.Pop();
                }
            }
            return null;
        }

        #endregion

        #region GetString

        /// <summary>
        /// gets the string identified by the 'name' argument;
        /// must not return 'null';
        /// returns 'name' as a fallback if no such string was found
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual string GetString(string name) {
            return GetString(defaultAssembly, defaultContextName, name);
        }
        /// <summary>
        /// gets the string specified by the 'assembly' and 'name' arguments;
        /// must not return 'null';
        /// returns 'name' as a fallback if no such string was found
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetString(Assembly assembly, string name) {
            return GetString(assembly, defaultContextName, name);
        }
        /// <summary>
        /// gets the string specified by the 'assembly', 'contextName' and 'name' arguments;
        /// must not return 'null';
        /// returns 'name' as a fallback if no such string was found
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetString(Assembly assembly, string contextName, string name) {
            string value = null;

            // Guid sections are stripped before any lookup, so providers, caches and the parent
            // all see the same key.
            if (LocalizationFactory.NoGuidInResourceNames)
                name = RemoveGuidsFromResourceName(name);

            // try to get the value with the parent LocalizationProvider first ?
            if (parentOverride && parentLocalizationManager != null) {
                // The parent signals "not found" by returning name itself. Strings compare by
                // value, so a translation whose text equals the key is also treated as not found.
                value = this.parentLocalizationManager.GetString(name);
                if (value != name)
                    return value;
            }
            // first try to get the value with my related LocalizationProviders
            int indexProvider = -1;
            // indexProvider records where the loops stopped, for the cache update in finally. The
            // finally also runs on a hit, because return leaves through it.
            try {
                for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                    if (localizationProvidersArray[indexProvider].GetString(assembly, contextName, name, out value))
                        return value;
                }
                // try to get the value with my related LocalizationProviders with fallbacks
                if (fallbackUILanguage != null && uiLanguage != fallbackUILanguage) {
                    for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                        if (localizationProvidersArray[indexProvider].GetString(assembly, contextName, name, fallbackUILanguage, out value))
                            return value;
                    }
                }
            }
            finally {
                // save to cache if no cache hit; also if value is not found in all providers; so that we won't search every time over again
                if (existLocalizationCaches) {
                    UpdateLocalizationCaches(assembly, contextName, name, uiLanguage, value, indexProvider);
                }
            }
            // try the parent LocalizationProvider
            if (parentLocalizationManager != null) {
                // This runs whether or not ParentOverride is set. The parent again uses its own
                // Assembly and ContextName.
                value = this.parentLocalizationManager.GetString(name);
                if (value != name)
                    return value;
            }
            // Last resorts: first the components pushed on this thread, possibly by another
            // manager, then the key itself.
            LocalizedComponentInfoList list = LocalizedComponentList;
            if (list.Count > 0) {
                return list.GetString(name);
            }
            return name;
        }
        /// <summary>
        /// gets the string specified by the 'assembly', 'contextName' and 'name' arguments;<br />
        /// returns 'name' as a fallback if no such string was found and if 'defaultValue' is 'null', otherwise
        /// 'defaultValue' is returned
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        /// <param name="uiLangageForDefault"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetString(Assembly assembly, string contextName, string name, string uiLangageForDefault, string defaultValue) {
            string value = null;

            if (LocalizationFactory.NoGuidInResourceNames)
                name = RemoveGuidsFromResourceName(name);

            // try to get the value with the parent LocalizationProvider first ?
            if (parentOverride && parentLocalizationManager != null) {
                // Here "not found" means the parent returned defaultValue; with defaultValue null,
                // any non-null result counts as found. The parent is asked with its own Assembly
                // and ContextName, with uiLangageForDefault passed through.
                value = this.parentLocalizationManager.GetString(parentLocalizationManager.Assembly, parentLocalizationManager.ContextName, name, uiLangageForDefault, defaultValue);
                if (value != defaultValue)
                    return value;
            }
            // first try to get the value with my related LocalizationProviders
            int indexProvider = -1;
            try {
                for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                    if (localizationProvidersArray[indexProvider].GetString(assembly, contextName, name, uiLangageForDefault, defaultValue, out value))
                        return value;
                }
                // try to get the value with my related LocalizationProviders with fallbacks
                if (fallbackUILanguage != null && uiLanguage != fallbackUILanguage) {
                    for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                        if (localizationProvidersArray[indexProvider].GetString(assembly, contextName, name, fallbackUILanguage, uiLangageForDefault, defaultValue, out value))
                            return value;
                    }
                }
            }
            finally {
                // save to cache if no cache hit; also if value is not found in all providers; so that we won't search every time over again
                if (existLocalizationCaches) {
                    UpdateLocalizationCaches(assembly, contextName, name, uiLanguage, value, indexProvider);
                }
            }
            // try the parent LocalizationProvider
            if (parentLocalizationManager != null) {
                value = this.parentLocalizationManager.GetString(parentLocalizationManager.Assembly, parentLocalizationManager.ContextName, name, uiLangageForDefault, defaultValue);
                if (value != defaultValue)
                    return value;
            }
            LocalizedComponentInfoList list = LocalizedComponentList;
            if (list.Count > 0) {
                return list.GetString(name, uiLangageForDefault, defaultValue);
            }
            // Returns defaultValue, which may be null, whereas the overloads without a default
            // fall back to name.
            return defaultValue;
        }

        /// <summary>
        /// gets the string corresponding to the 'name' and 'baseComponentName' arguments
        /// </summary>
        /// <param name="component" >
        /// component (container) to be localized
        /// </param>
        /// <param name="baseComponentName" >
        /// base name (key) for localizing of component (container); usually use
        /// ILocalizationContext.GetParentComponentName()
        /// </param>
        /// <param name="name" >
        /// name for object to be localized, in a hierarchical levels separated by '.' and prefixed with
        /// baseComponentName; see description of method 'LocalizeComponent' for more examples;
        /// must not be null or blank string;
        /// must begin with 'baseComponentName' as prefix
        /// </param>
        /// <returns>
        /// string; 'null' if the component's localization resources don't contain the specified object
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// if 'component' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'baseComponentName' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'name' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// if 'name' doesn't begin with 'baseComponentName' as prefix
        /// </exception>
        public virtual string GetString(object component, string baseComponentName, string name) {
            if (component == null)
                LocalizationErrorUtility.ThrowNullArgument("component", "LocalizationManager.GetString");
            if (baseComponentName == null)
                LocalizationErrorUtility.ThrowNullArgument("baseComponentName", "LocalizationManager.GetString");
            if (name == null)
                LocalizationErrorUtility.ThrowNullArgument("name", "LocalizationManager.GetString");

            // IndexOf uses the current culture, and an empty baseComponentName passes for any
            // name.
            if (name.IndexOf(baseComponentName) != 0)
                LocalizationErrorUtility.ThrowArgument("name", "{0} - The 'name' argument (value: '{1}') must have 'baseComponentName' (value: '{2}') as prefix", "LocalizationManager.GetString", name, baseComponentName);

            string value = null;
            LocalizedComponentInfoList list = LocalizedComponentList;
            ILocalizedComponent localizedComponent = LocalizationFactory.LocalizedComponents[component];
            LocalizedComponentInfo localizedInfo = null;
            // Only a component known to LocalizationFactory is pushed, and the finally below
            // undoes the push. Pop removes the last entry, so pushes and pops must stay strictly
            // nested on a thread.
            if (localizedComponent != null) {
                localizedInfo = new LocalizedComponentInfo(localizedComponent, baseComponentName);
                list.Push(localizedInfo);
            }
            try {
                // try to get the value with the parent LocalizationProvider first ?
                if (parentOverride && parentLocalizationManager != null) {
                    // The parent's component overload pushes the same component again onto the
                    // shared thread list before its own lookups.
                    value = this.parentLocalizationManager.GetString(component, baseComponentName, name);
                    if (value != name)
                        return value;
                }
                // first try to get the value with my related LocalizationProviders
                int indexProvider = -1;
                try {
                    for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                        // Providers are asked with this manager's default assembly and context,
                        // not the component's. The component's own resources are reached only
                        // through the list below.
                        if (localizationProvidersArray[indexProvider].GetString(defaultAssembly, defaultContextName, name, out value))
                            return value;
                    }
                    // try to get the value with my related LocalizationProviders with fallbacks
                    if (fallbackUILanguage != null && uiLanguage != fallbackUILanguage) {
                        for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                            if (localizationProvidersArray[indexProvider].GetString(defaultAssembly, defaultContextName, name, fallbackUILanguage, out value))
                                return value;
                        }
                    }
                }
                finally {
                    // save to cache if no cache hit; also if value is not found in all providers; so that we won't search every time over again
                    if (existLocalizationCaches) {
                        UpdateLocalizationCaches(defaultAssembly, defaultContextName, name, uiLanguage, value, indexProvider);
                    }
                }
                // try the parent LocalizationProvider
                if (parentLocalizationManager != null) {
                    value = this.parentLocalizationManager.GetString(component, baseComponentName, name);
                    if (value != name)
                        return value;
                }
                // Only when this call pushed a component. Otherwise name is returned, even if the
                // thread list holds entries from outer calls.
                if (localizedInfo != null) {
                    return list.GetString(name);
                }
            }
            finally {
                if (localizedInfo != null) {
                    list.Pop();
                }
            }
            return name;
        }
        /// <summary>
        /// gets the string corresponding to the 'name' and 'baseComponentName' arguments
        /// </summary>
        /// <param name="component" >
        /// component (container) to be localized
        /// </param>
        /// <param name="baseComponentName" >
        /// base name (key) for localizing of component (container); usually use
        /// ILocalizationContext.GetParentComponentName()
        /// </param>
        /// <param name="assembly" >
        /// assembly containing the resources
        /// </param>
        /// <param name="contextName" >
        /// name of the resourcestream within the assembly
        /// </param>
        /// <param name="name" >
        /// name for object to be localized, in a hierarchical levels separated by '.' and prefixed with
        /// baseComponentName; see description of method 'LocalizeComponent' for more examples;
        /// must not be null or blank string;
        /// must begin with 'baseComponentName' as prefix
        /// </param>
        /// <param name="defaultValue">
        /// default; must not return 'null';
        /// optional: use null if not neeed; then 'name' is used as fallback if member not found;
        /// optional if arguments: parentAssembly, parentContextName not used
        /// </param>
        /// <returns>
        /// returns 'name' as a fallback if no such string was found and if 'defaultValue' is 'null', otherwise
        /// 'defaultValue' is returned
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// if 'component' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'baseComponentName' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'assembly' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'name' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// if 'name' doesn't begin with 'baseComponentName' as prefix
        /// </exception>
        public virtual string GetString(object component, string baseComponentName, Assembly assembly, string contextName, string name, string defaultValue) {
            if (component == null)
                LocalizationErrorUtility.ThrowNullArgument("component", "LocalizationManager.GetString");
            if (baseComponentName == null)
                LocalizationErrorUtility.ThrowNullArgument("baseComponentName","LocalizationManager.GetString");
            if (assembly == null)
                LocalizationErrorUtility.ThrowNullArgument("assembly","LocalizationManager.GetString");
            if (name == null)
                LocalizationErrorUtility.ThrowNullArgument("name", "LocalizationManager.GetString");

            if (name.IndexOf(baseComponentName) != 0)
                LocalizationErrorUtility.ThrowArgument("name", "{0} - The 'name' argument (value: '{1}') must have 'baseComponentName' (value: '{2}') as prefix", "LocalizationManager.GetString", name, baseComponentName);

            string value = null;
            LocalizedComponentInfoList list = LocalizedComponentList;
            ILocalizedComponent localizedComponent = LocalizationFactory.LocalizedComponents[component];
            LocalizedComponentInfo localizedInfo = null;
            if (localizedComponent != null) {
                localizedInfo = new LocalizedComponentInfo(localizedComponent, baseComponentName);
                list.Push(localizedInfo);
            }
            try {
                // try to get the value with the parent LocalizationProvider first ?
                if (parentOverride && parentLocalizationManager != null) {
                    // uiLangageForDefault is always null on this path.
                    value = this.parentLocalizationManager.GetString(parentLocalizationManager.Assembly, parentLocalizationManager.ContextName, name, null, defaultValue);
                    if (value != defaultValue)
                        return value;
                }
                // first try to get the value with my related LocalizationProviders
                int indexProvider = -1;
                try {
                    for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                        if (localizationProvidersArray[indexProvider].GetString(assembly, contextName, name, null, defaultValue, out value))
                            return value;
                    }
                    // try to get the value with my related LocalizationProviders with fallbacks
                    if (fallbackUILanguage != null && uiLanguage != fallbackUILanguage) {
                        for (indexProvider = 0; indexProvider < countLocalizationProviders; indexProvider += 1) {
                            if (localizationProvidersArray[indexProvider].GetString(assembly, contextName, name, fallbackUILanguage, null, defaultValue, out value))
                                return value;
                        }
                    }
                }
                finally {
                    // save to cache if no cache hit; also if value is not found in all providers; so that we won't search every time over again
                    if (existLocalizationCaches) {
                        UpdateLocalizationCaches(assembly, contextName, name, uiLanguage, value, indexProvider);
                    }
                }
                // try the parent LocalizationProvider
                if (parentLocalizationManager != null) {
                    value = this.parentLocalizationManager.GetString(parentLocalizationManager.Assembly, parentLocalizationManager.ContextName, name, null, defaultValue);
                    if (value != defaultValue)
                        return value;
                }
                if (localizedInfo != null) {
                    return list.GetString(name, null, defaultValue);
                }
            }
            finally {
                if (localizedInfo != null) {
                    list.Pop();
                }
            }
            return defaultValue;
        }

        #endregion

        #region Localize

        /// <summary>
        /// localizes the 'obj' argument / object, identified by the 'name' argument
        /// </summary>
        /// <param name="obj">
        /// the object to be localized
        /// </param>
        /// <param name="name">
        /// name of the object to be localized;
        /// object localization will not be performed if blank
        /// </param>
        /// <returns></returns>
        public bool Localize(object obj, string name) {
            return Localize(obj, defaultAssembly, defaultContextName, name);
        }
        /// <summary>
        /// localizes the 'obj' argument / object, identified by the 'name' argument
        /// </summary>
        /// <param name="obj">
        /// the object to be localized
        /// </param>
        /// <param name="assembly"></param>
        /// <param name="name">
        /// name of the object to be localized;
        /// object localization will not be performed if blank
        /// </param>
        /// <returns></returns>
        public bool Localize(object obj, Assembly assembly, string name) {
            return this.Localize(obj, assembly, defaultContextName, name);
        }
        /// <summary>
        /// localizes the 'obj' argument / object, identified by the 'name' argument
        /// </summary>
        /// <param name="obj">
        /// the object to be localized
        /// </param>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Localize(object obj, Assembly assembly, string contextName, string name) {
            if (assembly == null)
                LocalizationErrorUtility.ThrowNullArgument("assembly", "LocalizationManager.Localize");
            if (name == null)
                LocalizationErrorUtility.ThrowNullArgument("name", "LocalizationManager.Localize");
            // A null object means nothing to localize and counts as success.
            if (obj == null)
                return true;

            Type type = obj.GetType();
            // Strings return false: the looked-up text would only reach the local obj, because obj
            // is not passed by reference. Strings held in fields, properties, arrays or hashtables
            // are localized, because the result is written back there.
            if (type == typeString)
                return false; // to be handled through 'autolocalization' path

            bool ok = LocalizeObjectWithType(ref obj, type, assembly, contextName, name);
            // Registers only at top level. Inside another localization the count is above 0. By
            // this point LocalizeObjectWithType has already undone its own increment.
            if (ok && autoLocalizeObjects && SuspendAutoLocalizationCount == 0) {
                // register object to be auto-localized
                AutoLocalizeInfo.AddAutoLocalizedResource(
                    Name,
                    autoLocalizeDictionary,
                    obj,
                    assembly,
                    contextName,
                    name);
            }
            return ok;
        }
        /// <summary>
        /// localizes the 'component' specified by the 'obj' argument, identified by the 'name' argument and relative
        /// to the 'baseComponentName' argument.
        /// </summary>
        /// <param name="component" >
        /// component (container) to be localized
        /// </param>
        /// <param name="baseComponentName" >
        /// base name (key) for localizing of component (container) relative to which the string
        /// localization resources are looked up; usually use ILocalizationContext.BaseComponentName
        /// </param>
        /// <param name="obj" >
        /// object to be localized
        /// </param>
        /// <param name="name" >
        /// name of object to be localized, in hierarchical levels separated by '.' and prefixed
        /// with the 'baseComponentName' argument
        /// </param>
        /// <returns>
        /// true, if localization was successful; false, otherwise
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// if 'component' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'baseComponentName' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'obj' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'name' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// if 'name' doesn't begin with 'baseComponentName' as prefix
        /// </exception>
        /// <remarks>
        /// The name refers to the id for localization of objects within a context (namespace); may contain '.'-levels with prefix
        /// defined by 'baseComponentName'. For example, if 'baseComponentName' is 'outputDialog.TopPanel', valid values for 'name' are
        /// '', 'outputDialog.TopPanel', 'outputDialog.TopPanel.name', 'outputDialog.TopPanel.name.Text'.
        /// </remarks>
        public virtual bool Localize(object component, string baseComponentName, object obj, string name) {
            return Localize(component, baseComponentName, obj, defaultAssembly, defaultContextName, name);
        }
        /// <summary>
        /// localizes the 'component' specified by the 'obj' argument, identified by the 'name' argument and relative
        /// to the 'baseComponentName' argument.
        /// </summary>
        /// <param name="component" >
        /// component (container) to be localized
        /// </param>
        /// <param name="baseComponentName" >
        /// base name (key) for localizing of component (container) relative to which the string
        /// localization resources are looked up; usually use ILocalizationContext.BaseComponentName
        /// </param>
        /// <param name="obj" >
        /// object to be localized
        /// </param>
        /// <param name="assembly">
        /// assembly containing localization resources ('Localized...'-file-like-resources); usually this is not 'null'
        /// </param>
        /// <param name="contextName" >
        /// context containing localization resources ('Localized...'-file-like-resources); usually this is not 'null'
        /// </param>
        /// <param name="name" >
        /// name of object to be localized, in hierarchical levels separated by '.' and prefixed
        /// with the 'baseComponentName' argument
        /// </param>
        /// <returns>
        /// true, if localization was successful; false, otherwise
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// if 'component' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'baseComponentName' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'assembly' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// if 'name' is 'null'
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// if 'name' doesn't begin with 'baseComponentName' as prefix
        /// </exception>
        /// <remarks>
        /// The name refers to the id for localization of objects within a context (namespace); may contain '.'-levels with prefix
        /// defined by 'baseComponentName'. For example, if 'baseComponentName' is 'outputDialog.TopPanel', valid values for 'name' are
        /// '', 'outputDialog.TopPanel', 'outputDialog.TopPanel.name', 'outputDialog.TopPanel.name.Text'.
        /// </remarks>
        public virtual bool Localize(object component, string baseComponentName, object obj, Assembly assembly, string contextName, string name) {
            if (component == null)
                LocalizationErrorUtility.ThrowNullArgument("component", "LocalizationManager.Localize");
            if (baseComponentName == null)
                LocalizationErrorUtility.ThrowNullArgument("baseComponentName", "LocalizationManager.Localize");
            if (assembly == null)
                LocalizationErrorUtility.ThrowNullArgument("assembly", "LocalizationManager.Localize");
            if (name == null)
                LocalizationErrorUtility.ThrowNullArgument("name", "LocalizationManager.Localize");
            if (name.IndexOf(baseComponentName) != 0)
                LocalizationErrorUtility.ThrowArgument("name", "{0} - The 'name' argument (value: '{1}') must have 'baseComponentName' (value: '{2}') as prefix", "LocalizationManager.Localize", name, baseComponentName);
            // A null obj counts as success, but only after the argument checks, unlike the shorter
            // overload.
            if (obj == null)
                return true;

            LocalizedComponentInfoList list = LocalizedComponentList;

            ILocalizedComponent localizedComponent = LocalizationFactory.LocalizedComponents[component];
            LocalizedComponentInfo localizedInfo = null;

            if (localizedComponent != null) {
                localizedInfo = new LocalizedComponentInfo(localizedComponent, baseComponentName);
                list.Push(localizedInfo);
            }
            bool ok = false;
            try {
                Type type = obj.GetType();
                if (type == typeString)
                    return false; // to be handled through 'autolocalization' path

                ok = LocalizeObjectWithType(ref obj, type, assembly, contextName, name);
                // localizedInfo, which may be null, is stored with the registration only if this
                // key has no entry yet. Later registrations under the same key keep the first one.
                if (ok && autoLocalizeObjects && SuspendAutoLocalizationCount == 0) {
                    // register object to be auto-localized
                    AutoLocalizeInfo.AddAutoLocalizedResource(
                        Name,
                        autoLocalizeDictionary,
                        obj,
                        assembly,
                        contextName,
                        name,
                        localizedInfo);
                }
            }
            finally {
                if (localizedInfo != null) {
                list.Pop();
                }
            }
            return ok;
        }

        /// <summary>
        /// removes the specified object from the collection of objects which would automatically be re-localized
        /// when the current localization / UI language changes
        /// </summary>
        /// <param name="obj"></param>
        public virtual void RemoveAutoLocalization(object obj) {
            if (obj == null)
                return;
            // Every entry is searched, since obj may be registered under several keys.
            foreach (AutoLocalizeInfo info in autoLocalizeDictionary.Values) {
                info.Remove(obj);
                // do not remove from autoLocalizeDictionary; will be cleaned up during localizing
            }
        }
        /// <summary>
        /// removes the specified object from the collection of objects which would automatically be re-localized
        /// when the current localization / UI language changes
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        public virtual void RemoveAutoLocalization(object obj, string name) {
            RemoveAutoLocalization(obj, defaultAssembly, defaultContextName, name);
        }
        /// <summary>
        /// removes the specified object from the collection of objects which would automatically be re-localized
        /// when the current localization / UI language changes
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="assembly"></param>
        /// <param name="name"></param>
        public virtual void RemoveAutoLocalization(object obj, Assembly assembly, string name) {
            RemoveAutoLocalization(obj, assembly, defaultContextName, name);
        }
        /// <summary>
        /// removes the specified object from the collection of objects which would automatically be re-localized
        /// when the current localization / UI language changes
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        public virtual void RemoveAutoLocalization(object obj, Assembly assembly, string contextName, string name) {
            // The key format matches AutoLocalizeInfo.Key. assembly must not be null, because
            // GetKey reads its FullName. Dead references are dropped first, so Count reflects live
            // objects before the entry is removed.
            string key = AutoLocalizeInfo.GetKey(assembly, contextName, name);
            AutoLocalizeInfo info = (AutoLocalizeInfo)autoLocalizeDictionary[key];
            if (info != null) {
                info.Clean();
                info.Remove(obj);
                if (info.Count == 0)
                    autoLocalizeDictionary.Remove(info.Key);
            }
        }

        #endregion

        #region Non-ILocalizationManager Interface Methods

        /// <summary>
        /// clears / flushes internal data immediately used for localization;
        /// this function is often called by a LocalizationProvider
        /// </summary>
        protected internal void ClearContext() {
            if (localizationContext != null) {
                this.LocalizedComponentList.Clear();
                localizationContext = null;
            }
        }

        // sets the context for the next localization operation(s) of this LocalizationManager instance
        // is used by the LocalizationContext localize/getstring methods
        protected internal void SetContext(object context) {
            if (context == null)
                return;
            // Only a LocalizedComponentInfoList is accepted; anything else throws
            // ArgumentException, and null is ignored above.
            if (!(context is LocalizedComponentInfoList))
                LocalizationErrorUtility.ThrowArgument("context", "{0} - The 'context' argument must be of type 'LocalizedComponentInfoList'; actual argument is of type: '{1}'", "LocalizationManager.SetContext", context.GetType().FullName);
            LocalizedComponentInfoList cx = (LocalizedComponentInfoList)context;

            // set localization context in the current thread
            LocalizedComponentInfoList lc = LocalizedComponentList;
            // A context can only be applied when this thread's component list is empty, or holds
            // exactly the same LocalizedComponentInfo instances in the same order. Otherwise a
            // Localize call in progress with pushed components would be mixed with foreign
            // entries. The context's entries are appended; nothing is replaced.
            if (lc.Count != 0 && !lc.Equals(cx)) {
                    LocalizationErrorUtility.ThrowInvalidOperation("{0} - Cannot set a localization context during when a normal 'Localize' operation is in progress",
                        "LocalizationManager.SetContext");
            }
            foreach (LocalizedComponentInfo li in cx)
                lc.Add(li);
            localizationContext = cx;
        }

        /// <summary>
        /// sets / gets LocalDataStore for counting if > 0, then automatic localization is suspended;
        /// automatic inheriting to all child-threads and their child-threads and so on
        /// </summary>
        protected internal int SuspendAutoLocalizationCount {
            get {
                // Per thread. The first read on a thread stores 0 through the setter, which also
                // creates an empty LocalizedObjects.
                object res = Thread.GetData(LocalizationManager.tlsSuspendAutoLocalizationCount);
                if (res == null) {
                    res = SuspendAutoLocalizationCount = 0;
                }
                return (int)res;
            }
            // Two cases empty LocalizedObjects: going from 0 to a positive count, and any set to 0
            // or below. So the set only holds objects of the current outermost localization.
            // Changing one positive count to another keeps it. The count lives in a static thread
            // slot, so it is per thread and shared by every LocalizationManager on that thread.
            set {
                if (value > 0) {
                    if (SuspendAutoLocalizationCount == 0) {
                        // first suspend count; clear cache for localized objects so that caching starts like with a new thread
                        LocalizedObjects.Clear();
                    }
                }
                // clear the cache regardless what happens with the suspend count if it indicates that we are not supposed to localize objects...
                else if (value <= 0) {
                    // no more suspend left; clear cache for localized objects so that objects can be localized again
                    LocalizedObjects.Clear();
                }
                Thread.SetData(LocalizationManager.tlsSuspendAutoLocalizationCount, value);
            }
        }
        /// <summary>
        /// gets LocalDataStore collection of LocalizedObjects performed on a thread; for performance reasons;
        /// automatic cleanup after first SuspendAutoLocalizationCount
        /// </summary>
        protected internal Dictionary<object, object> LocalizedObjects {
            get {
                // Keyed by reference through ReferenceEqualsEqualityComparer. Created lazily per
                // thread; the slot is static, so all managers on a thread share the dictionary.
                Dictionary<object, object> lo = Thread.GetData(LocalizationManager.tlsLocalizedObjects) as Dictionary<object, object>;
                if (lo == null) {
                    lo = LocalizedObjects = new Dictionary<object, object>(new ReferenceEqualsEqualityComparer());
                }
                return lo;
            }
            set {
                Thread.SetData(LocalizationManager.tlsLocalizedObjects, value);
            }
        }
        // property for thread with allocated data in thread local storage
        private LocalizedComponentInfoList LocalizedComponentList {
            // The slot is static, so every LocalizationManager on a thread pushes into and reads
            // the same component list. A lookup in one manager can therefore fall back to
            // components pushed by another manager further up the call stack.
            get {
                LocalizedComponentInfoList lc = Thread.GetData(LocalizationManager.tlsLocalizedComponentList) as LocalizedComponentInfoList;
                if (lc == null) {
                    lc = LocalizedComponentList = new LocalizedComponentInfoList();
                }
                return lc;
            }
            set {
                Thread.SetData(LocalizationManager.tlsLocalizedComponentList, value);
            }
        }

        #endregion

        #endregion

        #region Private / Protected Methods and Properties

        // Note:
        // 'existLocalizationCaches==true' (initialized during LocalizationProvider-change);
        // we can pass names without added members delimited by '_' (e.g. guid); CultureCode is taken additionally to CompanionName and GetString-Argument
        private static string ConstructResourceName(string componentName, string name) {
            // Joins componentName and name with a single dot. ("Dlg", "Text") and ("Dlg", ".Text")
            // both give "Dlg.Text", ("", ".Text") gives "Text", and ("Dlg", "") gives "Dlg". Both
            // arguments must be non-null.
            string resource = string.Empty;
            if (componentName.Length > 0) {
                if (componentName[componentName.Length - 1] != '.') {
                    resource = componentName;
                    if (name.Length > 0) {
                        if (name[0] != '.')
                            resource += '.';
                        resource += name;
                    }
                }
                else {
                    if (name.Length > 0) {
                        if (name[0] == '.')
                            // use one '.' (typically, baseComponentName is separated by '.')
                            resource += name.Substring(1);
                        else
                            resource += name;
                    }
                }
            }
            else {
                if (name.Length > 0) {
                    if (name[0] == '.')
                        // use one '.' (typically, baseComponentName is separated by '.')
                        resource = name.Substring(1);
                    else
                        resource = name;
                }
            }
            //remove guids from resource names
            if (LocalizationFactory.NoGuidInResourceNames)
                resource = RemoveGuidsFromResourceName(resource);
            return resource;
        }

        private static string RemoveGuidsFromResourceName(string resourceName) {
            // Cuts every "_{...}" section up to and including the next '}'. For example,
            // "okButton_{x}.Text" becomes "okButton.Text". Without a closing brace, everything
            // from "_{" on is dropped: "okButton_{x" becomes "okButton". Each pass removes the
            // "_{" it found, so the search restarts at the beginning and the loop ends.
            for (int indexOfGuid = resourceName.IndexOf("_{"); indexOfGuid >= 0; indexOfGuid = resourceName.IndexOf("_{")) {
                int indexOfClosingBracket = resourceName.IndexOf('}', indexOfGuid);
                if (indexOfClosingBracket < 0)
                    indexOfClosingBracket = resourceName.Length - 1;
                string chunk = string.Empty;
                if (indexOfGuid > 0)
                    chunk = resourceName.Substring(0, indexOfGuid);
                if (indexOfClosingBracket < resourceName.Length - 1) {
                    chunk += resourceName.Substring(indexOfClosingBracket + 1);
                }
                resourceName = chunk;
            }
            return resourceName;
        }

        /// <summary>
        /// Only removals matter. Entries linked to the removed component stay registered; only
        /// their link to it is cut.
        /// </summary>
        private void LocalizedComponents_CollectionChanged(object sender, CollectionChangeEventArgs e) {
            if (e.Action != CollectionChangeAction.Remove)
                return;
            ILocalizedComponent localizedComponent = (ILocalizedComponent)e.Element;
            // remove auto-localized components associated with the removed ILocalizedComponent instance
            foreach (AutoLocalizeInfo info in autoLocalizeDictionary.Values) {
                LocalizedComponentInfo li = info.LocalizedComponentInfo;
                if (li != null && li.LocalizedComponent == localizedComponent)
                    li.LocalizedComponent = null;
            }
        }

        /// <summary>
        /// Rebuilds the array snapshot that the lookup loops read instead of the collection. Until
        /// the first Changed event, the count is 0 and lookups skip providers entirely. Every
        /// provider in the new list gets the current language. Caching is on only while some
        /// provider implements ILocalizationCache.
        /// </summary>
        private void LocalizationProviders_Changed(object sender, EventArgs e) {
            existLocalizationCaches = false;
            countLocalizationProviders = this.localizationProviders.Count;
            localizationProvidersArray = new ILocalizationProvider[countLocalizationProviders];
            for (int index = 0; index < countLocalizationProviders; index += 1) {
                localizationProvidersArray[index] = this.localizationProviders[index];
                localizationProvidersArray[index].UILanguage = this.uiLanguage;
                existLocalizationCaches = existLocalizationCaches || localizationProvidersArray[index] is ILocalizationCache;
            }
        }

        /// <summary>
        /// Follows a parent's language change by taking the first candidate this manager supports.
        /// Candidates, in order: the parent's language, then FallbackUILanguage, then the thread's
        /// current UI culture. If none is supported, the language stays as it is. The early return
        /// also ends the round trip that starts when this manager's own setter pushes its language
        /// up to the parent.
        /// </summary>
        private void ParentLocalizationManager_UILanguageChanged(object sender, EventArgs e) {
            string language = parentLocalizationManager.UILanguage;
            if (UILanguage == language)
                return;
            ILocalizableLanguageInfoCollection supported = SupportedUILanguages;
            if (supported == null)
                return;
            if (supported[language] == null)
                language = FallbackUILanguage;
            if (supported[language] == null)
                language = CultureInfo.CurrentUICulture.Name;
            if (supported[language] == null)
                return;
            followingParent = true;
            try {
                this.UILanguage = language;
            }
            finally {
                followingParent = false;
            }
        }

        /// <summary>
        /// raises the UILanguageChanging event; reentry is not supported
        /// </summary>
        /// <param name="newUILanguage"></param>
        /// <returns></returns>
        protected virtual bool OnUILanguageChanging(string newUILanguage) {
            // Copied to a local, so a concurrent remove between the null check and the call cannot
            // leave a null delegate.
            LocalizationUILanguageChangingEventHandler eh = m_loalizationUILanguageChanging;
            if (eh != null) {
                LocalizationUILanguageChangingEventArgs e = new LocalizationUILanguageChangingEventArgs(newUILanguage);
                try {
                    // An exception from one handler stops the remaining handlers of the multicast
                    // delegate. It is logged and ignored, and Cancel as set before the throw still
                    // applies.
                    eh(this, e);
                }
                catch (Exception exc) {
                    // ignore exceptions raise from the event handler
                    if (logger.TraceError) {
                        logger.Log(string.Format(CultureInfo.InvariantCulture,"{0} - Error raising event 'UILanguageChanging'\r\n{1}","LocalizationManager.OnUILanguageChanging",LocalizationErrorUtility.GetCompleteExceptionAndStackTraceMessage(exc,"    ")));
                    }
                }
                return !e.Cancel;
            }
            return true;
        }
        /// <summary>
        /// raises the UILanguageChanged event; reentry is not supported
        /// </summary>
        protected virtual void OnUILanguageChanged() {
            // Copied to a local for the same reason as in OnUILanguageChanging; a throwing handler
            // also stops the later ones.
            EventHandler eh = m_loalizationUILanguageChanged;
            if (eh != null) {
                try {
                    eh(this, EventArgs.Empty);
                }
                catch (Exception exc) {
                    // ignore exceptions raised by the event handler
                    if (logger.TraceError) {
                        logger.Log(string.Format(CultureInfo.InvariantCulture,"{0} - Error raising event 'UILanguageChanged'" + DotNETExtensions.System.Environment.NewLine,LocalizationErrorUtility.GetCompleteExceptionAndStackTraceMessage(exc,"    ")));
                    }
                }
            }
        }

        /// <summary>
        /// localizes the object argument 'obj' of type argument 'type', from the resource
        /// entry 'name' and of the languages (code) specified by argument 'uilang'
        /// </summary>
        /// <param name="obj">
        /// the object to be localized
        /// </param>
        /// <param name="type">
        /// the type of the object to be localized
        /// </param>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected bool LocalizeObjectWithType(ref object obj, Type type, Assembly assembly, string contextName, string name) {
            if (obj == null)
                throw new ArgumentNullException("obj", "LocalizationManager.LocalizeObjectWithType - The object to be localized must not be 'null'");
            if (type == null)
                throw new ArgumentNullException("type", "LocalizationManager.LocalizeObjectWithType - The type of the object to be localized must not be 'null'");

            // Raising the count marks this thread as inside a localization, with two effects.
            // First, nested Localize calls (for example from ILocalizable.Localize) do not
            // register objects for auto-localization. Second, LocalizedObjects lives from the
            // outermost increment until the count falls back to 0. So each object is localized at
            // most once per outermost call, and reference cycles end. The finally block below must
            // always decrement, or the thread stays suspended.
            ++SuspendAutoLocalizationCount; // suspend autolocalizing while this performed
            try {
                // don't localize if type is primitive type
                if (type.IsPrimitive)
                    return false;
                // don't localize if type is enum type
                if (type.IsEnum)
                    return false;

                // Only reference types go further. Structs fall through to the final return true
                // without being changed. Primitives and enums have already returned false above.
                if (!type.IsValueType && type.IsClass) {
                    // applications' localization of objects supporting ILocalizable-interface
                    ILocalizable localizable = obj as ILocalizable;
                    if (localizable != null) {
                        // ILocalizable objects localize themselves. They get this manager, so
                        // their nested calls land back here with the count still raised.
                        if (LocalizedObjectsContains(obj))
                            return true;
                        LocalizedObjects.Add(obj, obj);
                        return localizable.Localize(this, assembly, contextName, name);
                    }
                    // default localization of objects of type string
                    if (type == LocalizationManager.typeString) {
                        // The current text is the default, so without a resource it stays
                        // unchanged ("OK" stays "OK"). The result replaces obj through the ref
                        // parameter.
                        obj = this.GetString(assembly, contextName, name, uiLanguage, (string)obj);
                        return true;
                    }
                    // default localization for windows forms and components
                    if (obj is Control) {
                        // For controls, all readable and writable public properties are walked
                        // except Parent and Tag; fields are not.
                        if (LocalizedObjectsContains(obj))
                            return true;
                        LocalizedObjects.Add(obj, obj);
                        return LocalizeObjectProperties(ref obj, type, true, false, assembly, contextName, name);
                    }
                    // default localization for arrays
                    if (obj is Array) {
                        if (LocalizedObjectsContains(obj))
                            return true;
                        LocalizedObjects.Add(obj, obj);

                        Array a = obj as Array;
                        Type elementType = type.GetElementType();
                        int rank = a.Rank;
                        int[] lowerBounds = new int[rank];
                        int[] upperBounds = new int[rank];
                        for (int i = 0; i < rank; i += 1) {
                            lowerBounds[i] = a.GetLowerBound(i);
                            upperBounds[i] = a.GetUpperBound(i);
                        }
                        int[] indices = new int[rank];
                        for (int i = 0; i < rank; i += 1)
                            indices[i] = lowerBounds[i];
                        bool hasElements = a.Length > 0;
                        // Walks all elements like an odometer. The last dimension advances
                        // fastest. When a dimension passes its upper bound, it resets to its lower
                        // bound and carries into the one before. Dimension 0 is never reset, so
                        // the loop ends once it passes its upper bound. Example for a 2x2 array:
                        // [0,0], [0,1], [1,0], [1,1]. hasElements stops zero-length arrays,
                        // including ones where only one dimension is empty, before GetValue is
                        // reached.
                        while (hasElements && indices[0] <= upperBounds[0]) {
                            // Each index is appended with a dot. Element [1,2] of "Menu.Items" is
                            // looked up as "Menu.Items.1.2", and non-zero lower bounds appear as
                            // they are.
                            string s = "";
                            for (int i = 0; i < rank; i += 1)
                                s = s + "." + indices[i].ToString();
                            object val = a.GetValue(indices);
                            if (val != null) {
                                // The first failing element ends the whole array with false.
                                // Elements already localized keep their new values.
                                if (!LocalizeObjectWithType(ref val, elementType, assembly, contextName, name + s))
                                    return false;
                                if (!a.IsReadOnly)
                                    a.SetValue(val, indices);
                            }
                            // increase upperBoundIndices
                            for (int i = rank - 1; i >= 0; i -= 1) {
                                if (++indices[i] <= upperBounds[i] || i == 0)
                                    break;
                                indices[i] = lowerBounds[i];
                            }
                        }
                        return true;
                    }
                    // default localization for hashtables
                    if (obj is Hashtable) {
                        if (LocalizedObjectsContains(obj))
                            return true;
                        LocalizedObjects.Add(obj, obj);

                        Hashtable h = obj as Hashtable;
                        // Results go to a copy first, because assigning to h while its enumerator
                        // is live makes the enumeration throw. Entries with null values are
                        // skipped and left as they are. Each value is localized by its runtime
                        // type under name + '.' + key.ToString(); for example, key 5 under
                        // "Dlg.Map" becomes "Dlg.Map.5". If any value fails, false is returned
                        // before the write-back, so no entry of h is reassigned.
                        Hashtable copy = new Hashtable();
                        foreach (DictionaryEntry e in h) {
                            object val = e.Value;
                            if (val != null) {
                                object key = e.Key;
                                Type t = val.GetType();
                                string s = key.ToString();
                                if (!LocalizeObjectWithType(ref val, t, assembly, contextName, name + '.' + s))
                                    return false;
                                copy.Add(key, val);
                            }
                        }
                        foreach (DictionaryEntry de in copy) {
                            h[de.Key] = de.Value;
                        }
                        return true;
                    }
                    // default localization for fields and properties for all other classes
                    // standard object, localize: localize fields+properties
                    if (LocalizedObjectsContains(obj))
                        return true;
                    LocalizedObjects.Add(obj, obj);
                    // Fields first, then only those properties marked with the attribute.
                    if (!LocalizeObjectFields(ref obj, type, assembly, contextName, name))
                        return false;
                    return LocalizeObjectProperties(ref obj, type, false, false, assembly, contextName, name);
                }
            }
            finally {
                --SuspendAutoLocalizationCount;
            }
            // default localization for structs etc.
            return true;
        }

        /// <summary>
        /// localizes the instance fields of the object argument 'obj' of type 'type' and with
        /// resource name 'name' (returns true; returns false if localization has failed)
        /// </summary>
        /// <param name="obj">
        /// the object to be localized
        /// </param>
        /// <param name="type">
        /// the type of the object to be localized
        /// </param>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected bool LocalizeObjectFields(ref object obj, Type type, Assembly assembly, string contextName, string name) {
            if (obj == null)
                throw new ArgumentNullException("obj", "LocalizationManager.LocalizeObjectFields - The object to be localized must not be 'null'");
            if (type == null)
                throw new ArgumentNullException("type", "LocalizationManager.LocalizeObjectFields - The type of the object to be localized must not be 'null'");

            // Returns all instance fields the type declares, public and non-public, plus inherited
            // non-private ones. Private fields of base classes are not returned.
            FieldInfo[] infos = type.GetFields(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            for (int n = infos.Length, i = 0; i < n; i += 1) {
                FieldInfo info = infos[i];
                LocalizableAttribute lattr = null;
                bool localize = true;
                string aname = null;
                object[] attrs = info.GetCustomAttributes(LocalizationManager.typeLocalizableAttribute, false);
                // Without the attribute every field is walked. With it, its Localize flag decides,
                // and a non-empty Name replaces the field name in the key. Example: field okButton
                // under "MainForm" is looked up as "MainForm.okButton".
                if (attrs.Length == 0) {
                    localize = true;
                }
                else {
                    lattr = (LocalizableAttribute)attrs[0];
                    localize = lattr.Localize;
                    aname = lattr.Name;
                    if (aname != null && aname.Length == 0)
                        aname = null;
                }
                if (localize) {
                    string valname = name + '.' + (aname != null ? aname : info.Name);
                    object value = info.GetValue(obj);
                    if (value != null) {

                        // A value whose GetHashCode throws is skipped. So is a value already
                        // localized in this outermost call, which ends reference cycles such as a
                        // parent and child pointing at each other.
                        try {

                            if (LocalizedObjectsContains(value))
                                continue;

                        }
                        catch (Exception) {
                            continue;
                        }

                        // Written back only on success. For a string field, the looked-up text
                        // replaces the old value.
                        if (LocalizeObjectWithType(ref value, info.FieldType, assembly, contextName, valname)) {
                            info.SetValue(obj, value);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// localizes the properties of the object argument 'obj' of type argument 'type'
        /// and with resource name 'name' (returns true; returns false if localization has failed)
        /// </summary>
        /// <param name="obj">
        /// the object to be localized
        /// </param>
        /// <param name="type">
        /// the type of the object to be localized
        /// </param>
        /// <param name="localizeDefault"></param>
        /// <param name="textOnly">
        /// [only valid if localizeDefault ==true] - localize only 'text'
        /// properties; ignore must other properties
        /// </param>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="name"></param>
        protected bool LocalizeObjectProperties(ref object obj, Type type, bool localizeDefault, bool textOnly, Assembly assembly, string contextName, string name) {
            if (obj == null)
                throw new ArgumentNullException("obj", "LocalizationManager.LocalizeObjectProperties - The object to be localized must not be 'null'");
            if (type == null)
                throw new ArgumentNullException("type", "LocalizationManager.LocalizeObjectProperties - The type of the object to be localized must not be 'null'");

            bool isControl = obj is Control;
            // Public instance properties only.
            PropertyInfo[] infos = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            for (int n = infos.Length, i = 0; i < n; i += 1) {
                PropertyInfo info = infos[i];
                LocalizableAttribute lattr = null;
                bool localize = localizeDefault;
                string aname = null;
                object[] attrs = info.GetCustomAttributes(LocalizationManager.typeLocalizableAttribute, false);
                // Without the attribute, localizeDefault decides: true for controls, false for all
                // other classes. So on plain objects only properties marked with the attribute are
                // walked. textOnly narrows that default further to string properties.
                if (attrs.Length == 0) {
                    localize = localizeDefault;
                    if (textOnly)
                        localize = localize && info.PropertyType == LocalizationManager.typeString;
                }
                else {
                    lattr = (LocalizableAttribute)attrs[0];
                    localize = lattr.Localize;
                    aname = lattr.Name;
                    if (aname != null && aname.Length == 0)
                        aname = null;
                }
                // The value is written back, so read-only and write-only properties are skipped
                // even when marked.
                localize = localize && info.CanRead && info.CanWrite;
                if (localize) {
                    // In .NET for windows forms controls localize Text, AccessibleDescription, AccessibleName - these are the localization
                    // relevant properties; ignore others; localize Parent name; even Parent.Tag can be ignored because the form is already
                    // ok; a child control, however, which gets localized as a child control is not
                    if (isControl) {
                        // Compared case-insensitively with the invariant culture. Parent is
                        // skipped so a control's walk doesn't climb into its container, and Tag is
                        // skipped because it holds arbitrary application data.
                        if (string.Compare(info.Name, PropertyParentName, true, CultureInfo.InvariantCulture) == 0 || string.Compare(info.Name, PropertyTagName, true, CultureInfo.InvariantCulture) == 0)
                            localize = false;
                    }
                }
                if(localize){
                    string valname = name + '.' + (aname != null ? aname : info.Name);
                    object value = info.GetValue(obj, null);
                    if (value != null) {

                        try {

                            if (LocalizedObjectsContains(value))
                                continue;

                        }
                        catch (Exception) {
                            continue;
                        }

                        if (LocalizeObjectWithType(ref value, info.PropertyType, assembly, contextName, valname)) {
                            info.SetValue(obj, value, null);
                        }
                    }
                }
            }
            return true;
        }

        

        private bool LocalizedObjectsContains(object obj) {
            if (obj == null)
                return false;

            return LocalizedObjects.ContainsKey(obj);
        }

        // performs automatic localization for all objects for which the autolocalize switch
        // is on - and which are registered for autolocalization
        private void PerformAutoLocalizationObjects() {
            if (!autoLocalizeObjects)
                return;
            long nStart = 0;
            if (logger.TraceInfo) {
                Time.QueryPerformanceCounter(ref nStart);
            }
            // Suspends registration, so the Localize calls below neither register objects anew nor
            // add to the entry being enumerated. Adding to an entry while info.Objects is
            // enumerated would make the enumeration throw.
            ++SuspendAutoLocalizationCount; // suspend autolocalizing while this performed
            try {
                if (logger.TraceInfo) {
                    logger.Log("{0} - manager: '{1}', {2} # keys", "LocalizationManager.PerformAutoLocalizationObjects", Name, autoLocalizeDictionary.Count);
                }
                // Empty entries are collected here and removed after the loop, because removing
                // from the Hashtable while enumerating its values would throw.
                ArrayList keys = new ArrayList();
                foreach (AutoLocalizeInfo info in autoLocalizeDictionary.Values) {
                    if (logger.TraceVerbose) {
                        logger.Log("{0} - auto localizing {1} instances: '{2}'", "LocalizationManager.PerformAutoLocalizationObjects", info.Count, info.ComponentName);
                    }
                    // Drops dead references first, so Count below only counts objects still alive.
                    info.Clean();
                    foreach (object obj in info.Objects) {
                        if (logger.TraceVerbose) {
                            logger.Log("{0} - manager: '{1}', auto localizing '{2}' of type: '{3}'", "LocalizationManager.PerformAutoLocalizationObjects", Name, info.ComponentName, obj.GetType().FullName);
                        }
                        LocalizedComponentInfo lci = info.LocalizedComponentInfo;
                        if (lci != null && lci.LocalizedComponent != null) {
                            // The component's own manager is switched to this language first, so
                            // the component fallback answers in the same language.
                            ILocalizedComponent lc = lci.LocalizedComponent;
                            // initialize UILanguage of the other localizationmanager
                            lc.LocalizationManager.UILanguage = this.uiLanguage;

                            // The component is held through a reference that may have been
                            // cleared. When it has, the object is re-localized without the
                            // component fallback.
                            object component = lc.Component.Target;
                            if (component != null) {
                                Localize(component, lci.BaseComponentName, obj, info.Assembly, info.ContextName, info.ComponentName);
                            }
                            else {
                                Localize(obj, info.Assembly, info.ContextName, info.ComponentName);
                            }
                        }
                        else {
                            Localize(obj, info.Assembly, info.ContextName, info.ComponentName);
                        }
                    }
                    if (info.Count == 0)
                        keys.Add(info);
                }
                // remove unreferenced AutoLocalizeInfo objects from dictionary
                foreach (AutoLocalizeInfo info in keys) {
                    autoLocalizeDictionary.Remove(info.Key);
                }
            }
            finally {
                --SuspendAutoLocalizationCount;
            }
            if (logger.TraceInfo) {
                long lEnd = 0;
                Time.QueryPerformanceCounter(ref lEnd);
                // Counter ticks divided by ticks per second. For example, 5,000,000 ticks at a
                // frequency of 10,000,000 logs 0.5 s.
                logger.Log("{0} - manager: '{1}', time: {2} s", "LocalizationManager.PerformAutoLocalizationObjects", Name, (float)(lEnd - nStart) / (float)LocalizationManager.queryPerformancefrequency);
            }
        }

        /// <summary>
        /// Called from finally blocks after a provider lookup loop. indexProvider is where that
        /// loop stopped. On a hit at index k, every cache provider at indexes 0..k-1 missed, so
        /// each gets the value saved under the current UI language. This holds even when the hit
        /// came from the fallback-language pass. Example: providers [cache, file, db] with a hit in
        /// db at index 2, so the cache at index 0 saves it. If no provider matched, indexProvider
        /// equals the provider count and nothing is saved. If a provider threw, indexProvider is
        /// the index of the provider that threw.
        /// </summary>
        private void UpdateLocalizationCaches(Assembly assembly, string contextName, string name, string uiLanguage, object value, int indexProvider) {
            if (!existLocalizationCaches)
                return;
            if (indexProvider >= countLocalizationProviders)
                return;
            for (int index = indexProvider - 1; index >= 0; index -= 1) {
                ILocalizationCache cache = this.localizationProvidersArray[index] as ILocalizationCache;
                if (cache != null)
                    cache.Save(this, assembly, contextName, name, uiLanguage, value);
            }
        }

        #endregion

        #region Classes and Structs

        /// <summary>
        /// Compares by identity, so distinct objects that are Equal are tracked separately. The
        /// hash still comes from the object's own GetHashCode, which may throw; the callers catch
        /// that and skip the value.
        /// </summary>
        private class ReferenceEqualsEqualityComparer : IEqualityComparer<object> {
            #region IEqualityComparer<object> Members

            public bool Equals(object x, object y) {
                return object.ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj) {
                if (obj == null)
                    return 0;
                return obj.GetHashCode();
            }

            #endregion
        }
    
        /// <summary>
        /// Registration entry for one assembly/context/name key. Objects are tracked through
        /// BKWeakReference keys, and Clean drops those whose IsAlive is false.
        /// </summary>
        private class AutoLocalizeInfo {
            public Assembly Assembly;
            public string ContextName;
            public string ComponentName;
            public LocalizedComponentInfo LocalizedComponentInfo;
            private Dictionary<BKWeakReference, object> m_weakReferences;

            // class methods
            public static void AddAutoLocalizedResource(string localizationManagerName, Hashtable autoLocalizeDictionary, object obj, Assembly assembly, string contextName, string componentName) {
                string key = GetKey(assembly, contextName, componentName);
                AutoLocalizeInfo info = (AutoLocalizeInfo)autoLocalizeDictionary[key];
                if (info == null) {
                    info = new AutoLocalizeInfo(assembly, contextName, componentName);
                    autoLocalizeDictionary.Add(key, info);
                }
                if (logger.TraceVerbose) {
                    logger.Log("{0} - adding autolocalization for manager: '{1}', context: '{2}', component: '{3}' of object with type: '{4}'", "AutoLocalizeInfo.AddAutoLocalizedResource", localizationManagerName, contextName, componentName, obj.GetType().FullName);
                }
                info.Add(obj);
            }
            /// <summary>
            /// The LocalizedComponentInfo is attached only when the entry is created; an existing
            /// entry keeps the one it has.
            /// </summary>
            public static void AddAutoLocalizedResource(string localizationManagerName, Hashtable autoLocalizeDictionary, object obj, Assembly assembly, string contextName, string componentName, LocalizedComponentInfo localizedComponentInfo) {
                string key = GetKey(assembly, contextName, componentName);
                AutoLocalizeInfo info = (AutoLocalizeInfo)autoLocalizeDictionary[key];
                if (info == null) {
                    info = new AutoLocalizeInfo(assembly, contextName, componentName);
                    info.LocalizedComponentInfo = localizedComponentInfo;
                    autoLocalizeDictionary.Add(key, info);
                }
                if (logger.TraceVerbose) {
                    logger.Log("{0} - adding autolocalization for manager: '{1}', context: '{2}', component: '{3}' of object with type: '{4}'", "AutoLocalizeInfo.AddAutoLocalizedResource", localizationManagerName, contextName, componentName, obj.GetType().FullName);
                }
                info.Add(obj);
            }
            /// <summary>
            /// Example: contextName "Main" and componentName "Main.okButton" give "&lt;assembly
            /// full name&gt;/Main/Main.okButton". Key below must build the identical string, since
            /// it is used to remove the entry.
            /// </summary>
            public static string GetKey(Assembly assembly, string contextName, string componentName) {
                return assembly.FullName + '/' + contextName + '/' + componentName;
            }

            // instance methods
            public string Key { get { return Assembly.FullName + '/' + ContextName + '/' + ComponentName; } }
            public AutoLocalizeInfo(Assembly assembly, string contextName, string componentName) {
                Assembly = assembly;
                ContextName = contextName;
                ComponentName = componentName;
                m_weakReferences = new Dictionary<BKWeakReference, object>();
                LocalizedComponentInfo = null;
            }
            public int Count { get { return m_weakReferences.Count; } }
            /// <summary>
            /// A new BKWeakReference is built for the lookup, so Add and Remove rely on
            /// BKWeakReference's own equality and hash to find an existing entry. Adding the same
            /// object twice is ignored.
            /// </summary>
            public void Add(object obj) {
                BKWeakReference weakRef = new BKWeakReference(obj);
                if (!m_weakReferences.ContainsKey(weakRef))
                    m_weakReferences.Add(weakRef, null);
            }
            public void Remove(object obj) {
                BKWeakReference weakRef = new BKWeakReference(obj);
                if (m_weakReferences.ContainsKey(weakRef))
                    m_weakReferences.Remove(weakRef);
            }
            public void Clean() {
                // a dictionary cannot be modified during enumeration of key collection
                m_weakReferences.Keys
                    .Where(key => !key.IsAlive)
                    .ToList()
                    .ForEach(weakRef => m_weakReferences.Remove(weakRef));
                    
            }
            public IEnumerable<Object> Objects {
                get { //yield iteration of the dictionary's keys that are still alive (not garbage collected)
                    foreach (BKWeakReference weakRef in m_weakReferences.Keys) {
                        // Target is read once into a local, so the object cannot be collected
                        // between the null check and the yield. The sequence is lazy: the
                        // dictionary must not change while a caller is still iterating.
                        object obj = weakRef.Target;
                        if (obj != null) {
                            yield return obj; //run-time method for iterator
                        }
                    }
                }

            }
        }
        private class LocalizedComponentInfo {
            public ILocalizedComponent LocalizedComponent;
            public string BaseComponentName;
            public bool Active;
            public string RemoveBaseComponentName(string resourceName) {
                // string.IndexOf(string) compares with the current culture. An empty
                // BaseComponentName matches at 0, so the name is kept apart from one leading dot
                // being dropped.
                if (resourceName.IndexOf(BaseComponentName) == 0) {
                    resourceName = resourceName.Substring(BaseComponentName.Length);
                    if (resourceName.Length > 0 && resourceName[0] == '.')
                        resourceName = resourceName.Substring(1);
                }
                return resourceName;
            }
            public Font GetFont(string name) {
                // Guards against re-entry. The component's manager may consult the same
                // thread-local component list and come back here. Returning null makes the caller
                // treat this component as a miss instead of recursing.
                if (Active)
                    return null;
                try {
                    Active = true;
                    // Maps a name relative to the pushed base into the component's own namespace.
                    // Example: base "outputDialog.TopPanel", name
                    // "outputDialog.TopPanel.name.Text" and component name "Report" give
                    // "Report.name.Text". That key is looked up with the component's manager,
                    // assembly and context.
                    string n = LocalizationManager.ConstructResourceName(LocalizedComponent.ComponentName, RemoveBaseComponentName(name));
                    return LocalizedComponent.LocalizationManager.GetFont(LocalizedComponent.Assembly, LocalizedComponent.ContextName, n);
                }
                finally {
                    Active = false;
                }
            }
            public string GetString(string name) {
                if (Active)
                    return null;
                try {
                    Active = true;
                    string n = LocalizationManager.ConstructResourceName(LocalizedComponent.ComponentName, RemoveBaseComponentName(name));
                    return LocalizedComponent.LocalizationManager.GetString(LocalizedComponent.Assembly, LocalizedComponent.ContextName, n);
                }
                finally {
                    Active = false;
                }
            }
            public string GetString(string name, string uiLangageForDefault, string defaultValue) {
                if (Active)
                    return null;
                try {
                    Active = true;
                    string n = LocalizationManager.ConstructResourceName(LocalizedComponent.ComponentName, RemoveBaseComponentName(name));
                    return LocalizedComponent.LocalizationManager.GetString(LocalizedComponent.Assembly, LocalizedComponent.ContextName, n, uiLangageForDefault, defaultValue);
                }
                finally {
                    Active = false;
                }
            }
            /// <summary>
            /// Guid sections are removed once here, matching the stripping that
            /// ConstructResourceName and GetString apply to names, so RemoveBaseComponentName
            /// compares like with like.
            /// </summary>
            public LocalizedComponentInfo(ILocalizedComponent localizedComponent, string baseComponentName) {
                LocalizedComponent = localizedComponent;
                // Note: remove guids right here to streamline the other methods
                if (LocalizationFactory.NoGuidInResourceNames)
                    baseComponentName = RemoveGuidsFromResourceName(baseComponentName);
                BaseComponentName = baseComponentName;
                Active = false;
            }
        }
        /// <summary>
        /// A stack of the components currently being localized on a thread: Push appends and Pop
        /// removes the last. Pop and Last throw on an empty list.
        /// </summary>
        private class LocalizedComponentInfoList : List<LocalizedComponentInfo> {
            public bool Active;
            public LocalizedComponentInfo Last { get { return this[this.Count - 1]; } }
            public Font GetFont(string name) {
                // Re-entry guard for the whole list. A nested lookup through a component's manager
                // reaches this same list, because the list is thread-local for all managers.
                if (Active)
                    return null;
                try {
                    Active = true;
                    for (int i = 0; i < this.Count; i += 1) {
                        LocalizedComponentInfo li = this[i];
                        Font ft = li.GetFont(name);
                        if (ft != null)
                            return ft;
                    }
                }
                finally {
                    Active = false;
                }
                return null;
            }
            public string GetString(string name) {
                if (Active)
                    return null;
                try {
                    Active = true;
                    // Index 0 is the first entry pushed, so the outermost component is asked
                    // first. A result that is null or equal to name counts as a miss.
                    for (int i = 0; i < this.Count; i += 1) {
                        LocalizedComponentInfo li = this[i];
                        string text = li.GetString(name);
                        if (text != null && text != name)
                            return text;
                    }
                }
                finally {
                    Active = false;
                }
                return name;
            }
            public string GetString(string name, string uiLangageForDefault, string defaultValue) {
                if (Active)
                    return null;
                try {
                    Active = true;
                    for (int i = 0; i < this.Count; i += 1) {
                        LocalizedComponentInfo li = this[i];
                        string text = li.GetString(name, uiLangageForDefault, defaultValue);
                        // A miss here means null or a result equal to defaultValue, so a
                        // translation identical to defaultValue is passed over.
                        if (text != null && text != defaultValue)
                            return text;
                    }
                }
                finally {
                    Active = false;
                }
                return defaultValue;
            }
            public void Pop() {
                RemoveAt(this.Count - 1);
            }
            public void Push(LocalizedComponentInfo info) {
                this.Add(info);
            }
            /// <summary>
            /// Two lists are equal when they hold the same LocalizedComponentInfo instances in the
            /// same order; SetContext relies on this.
            /// </summary>
            public override bool Equals(object obj) {
                LocalizedComponentInfoList list = obj as LocalizedComponentInfoList;
                if (list == null)
                    return false;
                if (this.Count != list.Count)
                    return false;
                for (int i = 0; i < this.Count; i += 1) {
                    if ((object)this[i] != (object)list[i])
                        return false;
                }
                return true;
            }
            public override int GetHashCode() {
                return base.GetHashCode();
            }
            public LocalizedComponentInfoList() {
                this.Active = false;
            }
            public LocalizedComponentInfoList(LocalizedComponentInfoList list) {
                Active = list.Active;
                for (int i = 0; i < list.Count; i += 1) {
                    LocalizedComponentInfo li = list[i];
                    Add(li);
                }
            }
        }

        #endregion
    }
}
