using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Represents information about the content of localization manager.</summary>
  /// <remarks>Enables creating parent-child hierarchy; see CreateChild method. This arrangement may be used to localize some sub-components.
  /// This should help to reduce size of the primary localization manager sources by moving specific localized resources to the child manager.
  /// For example: localization of controls and form may be performed by using different localization managers if child manager is created.</remarks>
  [Guid("3CB36BFB-1639-4745-A0C9-4C8D2FD4B2BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ILocalizationManager
  {
    /// <summary>Occurs before changing user interface language by assigning value of <see cref="UILanguage"/>.</summary>
    /// <remarks>Change of language will not occur if e.Cancel is set true handling event; see <see cref="LocalizationUILanguageChangingEventArgs"/>.</remarks>
    event LocalizationUILanguageChangingEventHandler UILanguageChanging;
    /// <summary>Occurs after changing user interface language by assigning value of <see cref="UILanguage"/>.</summary>
    event EventHandler UILanguageChanged;
    /// <summary>Get readonly name of the localization manager.</summary>
    string Name { get; }
    /// <summary>Get or set the application name. The property is used when localization manager is unable to localize an object because no context name was specified explicitly
    /// and the component does not implement <see cref="System.ComponentModel.IComponent"/>.</summary>
    string ApplicationName { get; set; }
    /// <summary>Get or set the application assembly. The property is used when localization manager is unable to localize an object because no assembly was specified explicitly
    /// and the component does not implement <see cref="System.ComponentModel.IComponent"/>.</summary>
    Assembly Assembly { get; set; }
    /// <summary>Get or set the application context name. The property is used when localization manager is unable to localize an object because no context name was specified explicitly
    /// and the component does not implement <see cref="System.ComponentModel.IComponent"/>.</summary>
    /// <remarks>Render priority of the values of context name: (1) context name value is specified explicitly when using <see cref="ILocalizationManager"/>.Localize usages.
    ///see <see cref="ILocalizationContext"/>.Localize usages.
    ///(2) default value of context name is generated for the control if it implements <see cref="System.ComponentModel.IComponent"/>; see <see cref="ILocalizationManager"/>.GetDefaultContextName.
    ///(3) if previous conditions fail then context name is assigned is based on property <see cref="ContextName"/>.</remarks>
    string ContextName { get; set; }
    /// <summary>Get or set localization manager that is parent of the current localization manager.</summary>
    ILocalizationManager Parent { get; set; }
    /// <summary>Determines if localization manger will be parent manager such that localization data are not collected from children. All children will inherit a parent
    /// localization environment such as UI langugage.</summary>
    bool ParentOverride { get; set; }
    /// <summary>Get child localization managers.</summary>
    ILocalizationManagerCollection Children { get; }
    /// <summary>Get default language code corresponding to the application localization assembly.</summary>
    string DefaultUILanguage { get; }
    /// <summary>Get or set fallback language code to be used on localization when exact requested UI language assembly is not found. In most cases this may be targeted to
    /// the default language or one of international, popular languages such as English, German, French, Italian. By default the same language as default language is set up.</summary>
    /// <remarks>To cancel usage of fallback language code set it to DefaultUILanguage or null value for string value.</remarks>
    string FallbackUILanguage { get; set; }
    /// <summary>Get or set the user interface language such as "en".</summary>
    /// <remarks>If assigned value exactly matches value of <see cref="UserDefaultUILanguage"/> then <see cref="UserDefaultUILanguage"/> is used.
    /// If assigned value exactly matches value of <see cref="DefaultUILanguage"/> then <see cref="DefaultUILanguage"/> is used.
    /// Be equal to <see cref="CultureInfo.CurrentUICulture"/>.</remarks>
    string UILanguage { get; set; }
    /// <summary>Get user default native language code such as "en" for American English.</summary>
    string UserDefaultUILanguage { get; }
    /// <summary>Get a list of supported UI language.</summary>
    ILocalizableLanguageInfoCollection SupportedUILanguages { get; }
    /// <summary>Get or set if the localization manager automatically localizes an object added to the AutoLocalizeObjects collection for UILanguageChanged event.</summary>
    /// <remarks>Returns true if auto localization occurs for the specified object; otherwise - returns false.</remarks>
    bool AutoLocalizeObjects { get; set; }
    /// <summary>Get or set if the localization manager automatically saves into the assembly resource strings that are not found by calls to GetString</summary>
    /// <remarks>Returns true if auto saving occurs if not localized data are successfully obtained; otherwise - returns false.</remarks>
    bool AutoSaveUnknown { get; set; }
    /// <summary>Get or set if value indicating whether to read/write localized values to a configured by LocalizationService cache.</summary>
    /// <remarks>Returns true if localization caching is performed; otherwise returns false.</remarks>
    bool EnableCaching { get; set; }
    /// <summary>Get the the collection of localization provider objects.</summary>
    /// <remarks>Use the Add method to add new localization providers. Before performing querying localization providers, call Initialize() method.</remarks>
    LocalizationProviderCollection LocalizationProviders { get; }
    /// <summary>Clear all data from the localization manager.</summary>
    void Clear();
    /// <summary>Create a localization context API suffix for repetitive access to the localized strings.</summary>
    ILocalizationContext CreateContext(string componentName);

    /// <summary>
    /// <see cref="ILocalizationManager"/>GetFont method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetFont.
    /// </summary>
    Font GetFont(string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetFont method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetFont.
    /// </summary>
    Font GetFont(Assembly assembly, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetFont method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetFont.
    /// </summary>
    Font GetFont(Assembly assembly, string contextName, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetFont method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetFont.
    /// </summary>
    Font GetFont(object component, string baseComponentName, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetFont method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetFont.
    /// </summary>
    Font GetFont(object component, string baseComponentName, Assembly assembly, string contextName, string name);

    /// <summary>
    /// <see cref="ILocalizationManager"/>GetString method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetString.
    /// </summary>
    string GetString(string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetString method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetString.
    /// </summary>
    string GetString(Assembly assembly, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetString method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetString.
    /// </summary>
    string GetString(Assembly assembly, string contextName, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetString method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetString.
    /// </summary>
    string GetString(Assembly assembly, string contextName, string name, string uiLangageForDefault, string defaultValue);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetString method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetString.
    /// </summary>
    string GetString(object component, string baseComponentName, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>GetString method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.GetString.
    /// </summary>
    string GetString(object component, string baseComponentName, Assembly assembly, string contextName, string name, string defaultValue);

    /// <summary>
    /// <see cref="ILocalizationManager"/>.Localize method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.Localize.
    /// </summary>
    bool Localize(object obj, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>.Localize method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.Localize.
    /// </summary>
    bool Localize(object obj, Assembly assembly, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>.Localize method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.Localize.
    /// </summary>
    bool Localize(object obj, Assembly assembly, string contextName, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>.Localize method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.Localize.
    /// </summary>
    bool Localize(object component, string baseComponentName, object obj, string name);
    /// <summary>
    /// <see cref="ILocalizationManager"/>.Localize method calls are equivalent to <see cref="PRIROLOR.Platform.Utility.ILocalizationContext"/>.Localize.
    /// </summary>
    bool Localize(object component, string baseComponentName, object obj, Assembly assembly, string contextName, string name);

    /// <summary>Remove automatic localization by the specifified objct name set up by the calls to the Localize() method family.</summary>
    /// <remarks>Release internally stored reference to the specified name and associated object.</remarks>
    void RemoveAutoLocalization(object obj);

    /// <summary>Remove automatic localization of the component according to the object name and assembly in which it is defined.</summary>
    /// <remarks>Release internally stored reference to the specified name, assembly and associated object.</remarks>
    void RemoveAutoLocalization(object obj, string name);

    /// <summary>Remove automatic localization of the component according to the object name and assembly in which it is defined.</summary>
    /// <remarks>Release internally stored reference to the specified name, assembly and associated object.</remarks>
    void RemoveAutoLocalization(object obj, Assembly assembly, string name);

    /// <summary>Remove automatic localization of the component according to the object name and assembly in which it is defined.</summary>
    /// <remarks>Release internally stored reference to the specified name, assembly, context name and the associated object.</remarks>
    void RemoveAutoLocalization(object obj, Assembly assembly, string contextName, string name);
  }
}
