using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Enables using localization manager to localize the component.</summary>
  [Guid("66CCB387-220B-4bf0-A7D8-A1E6963EBC50"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ILocalizable
  {
    /// <summary>Localize current component with the localization manager.</summary>
    bool Localize([In, MarshalAs(UnmanagedType.Interface)] ILocalizationManager lm, [In, MarshalAs(UnmanagedType.Interface)] Assembly assembly, [In, MarshalAs(UnmanagedType.BStr)] string contextName, [In, MarshalAs(UnmanagedType.BStr)] string componentName);
  }
}
