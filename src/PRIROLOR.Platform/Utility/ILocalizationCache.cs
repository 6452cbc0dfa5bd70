using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Enables external localization manager cache to store certain cultures in the cache automatically when missing in case when developer
  /// prefer putting this into the external storage.</summary>
  [Guid("D292691F-970D-44a9-AA4A-20AB322D0DDC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ILocalizationCache
  {
    /// <summary>Save object into internal cache.</summary>
    /// <remarks>Returns true if successfully acquired value and cache it; otherwise returns false.</remarks>
    bool Save([In, MarshalAs(UnmanagedType.Interface)] ILocalizationManager lm, [In, MarshalAs(UnmanagedType.Interface)] Assembly assembly, [In, MarshalAs(UnmanagedType.BStr)] string contextName, [In, MarshalAs(UnmanagedType.BStr)] string componentName, [In, MarshalAs(UnmanagedType.BStr)] string uiLanguage, [In, MarshalAs(UnmanagedType.Struct)] object value);
  }
}
