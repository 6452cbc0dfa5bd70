using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Arguments of the UILanguageChanging event; set Cancel to keep the current UI language.</summary>
  public class LocalizationUILanguageChangingEventArgs : CancelEventArgs
  {
    private string uiLanguage;

    /// <summary>The UI language that is about to become current.</summary>
    public string UILanguage { get { return uiLanguage; } }

    /// <summary>Creates the arguments for the new UI language.</summary>
    public LocalizationUILanguageChangingEventArgs(string uiLanguage)
    {
      this.uiLanguage = uiLanguage;
    }
  }
}
