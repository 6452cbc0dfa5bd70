using System;
using System.Drawing;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// A localization context created by <see cref="LocalizationManager.CreateContext"/>: each call
  /// applies the stored context of localized components to the manager, then localizes through the manager.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  internal class LocalizationContext : ILocalizationContext
  {
    private LocalizationManager lm;
    private string componentName;
    private object context;

    public string ComponentName { get { return componentName; } }

    public ILocalizationManager LocalizationManager { get { return lm; } }

    public Font GetFont(string name)
    {
      lm.SetContext(context);
      try {
        return lm.GetFont(name);
      }
      finally {
        lm.ClearContext();
      }
    }

    public string GetString(string name)
    {
      lm.SetContext(context);
      try {
        return lm.GetString(name);
      }
      finally {
        lm.ClearContext();
      }
    }

    public bool Localize(object obj, string name)
    {
      lm.SetContext(context);
      try {
        return lm.Localize(obj, name);
      }
      finally {
        lm.ClearContext();
      }
    }

    public LocalizationContext(LocalizationManager lm, string componentName, object context)
    {
      if (lm == null)
        LocalizationErrorUtility.ThrowNullArgument("lm", "LocalizationContext constructor");
      this.lm = lm;
      this.componentName = componentName;
      this.context = context;
    }
  }
}
