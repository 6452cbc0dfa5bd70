using System;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Access localized information about local and native name of the language.</summary>
  public interface ILocalizableLanguageInfo : IComparable
  {
    /// <summary>Get language real name (english name).</summary>
    string Name { get; set; }
    /// <summary>Get name of the language written using characters of the language.</summary>
    string NativeName { get; set; }
    /// <summary>Get name of the language written using reduced set of characters from the language if number of modifiers is limited such as for input keyboard or device.</summary>
    string SimpleNativeName { get; set; }
    /// <summary>Read culture data from the path.</summary>
    /// <param name="path">Path string for xml file.</param>
    /// <remarks>Developer should implement action for example create and/or initialize a list containing names of supported UI languages.
    /// See an example of localization manager for further information. <see cref="IHasDefaultData"/>.</remarks>
    void ReadXml(string path);
  }
}
