using System;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Process wide registry of the localization managers and of the localized components.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class LocalizationFactory
  {
    private static bool noGuidInResourceNames = false;
    private static readonly LocalizationManagerCollection localizationManagers = new LocalizationManagerCollection();
    private static readonly LocalizedComponentCollection localizedComponents = new LocalizedComponentCollection();

    /// <summary>Whether '_{...}' (guid) sections are removed from resource names before lookup.</summary>
    public static bool NoGuidInResourceNames
    {
      get { return noGuidInResourceNames; }
      set { noGuidInResourceNames = value; }
    }

    /// <summary>All localization managers created (a manager adds itself and removes itself on Dispose).</summary>
    public static ILocalizationManagerCollection LocalizationManagers
    {
      get { return localizationManagers; }
    }

    /// <summary>The components registered for localization.</summary>
    public static ILocalizedComponentCollection LocalizedComponents
    {
      get { return localizedComponents; }
    }
  }
}
