using System.Collections;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Represents format specific resource types.</summary>
  public interface ILocalizableLanguageInfoEnumerator : IEnumerator
  {
    /// <summary>Get current <see cref="ILocalizableLanguageInfo"/> value.</summary>
    new ILocalizableLanguageInfo Current { get; }
  }
}
