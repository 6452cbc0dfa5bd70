using System;
using System.Xml;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>The name, native name and simple native name of a UI language.</summary>
  public class LocalizableLanguageInfo : ILocalizableLanguageInfo
  {
    private string name;
    private string nativeName;
    private string simpleNativeName;

    /// <summary>Get language real name (english name).</summary>
    public string Name { get { return name; } set { name = value; } }
    /// <summary>Get name of the language written using characters of the language.</summary>
    public string NativeName { get { return nativeName; } set { nativeName = value; } }
    /// <summary>Get name of the language written using reduced set of characters from the language.</summary>
    public string SimpleNativeName { get { return simpleNativeName; } set { simpleNativeName = value; } }

    /// <summary>
    /// Read the language data from the xml file (elements 'Name', 'NativeName', 'SimpleNativeName'
    /// below the root element); a missing element keeps the current value.
    /// </summary>
    public void ReadXml(string path)
    {
      XmlDocument document = new XmlDocument();
      document.XmlResolver = null;
      document.Load(path);
      XmlElement root = document.DocumentElement;
      if (root == null)
        return;
      name = ReadElement(root, "Name", name);
      nativeName = ReadElement(root, "NativeName", nativeName);
      simpleNativeName = ReadElement(root, "SimpleNativeName", simpleNativeName);
    }

    /// <summary>Languages are ordered by their name.</summary>
    public int CompareTo(object obj)
    {
      ILocalizableLanguageInfo other = obj as ILocalizableLanguageInfo;
      if (other == null)
        return 1;
      return String.Compare(name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    private static string ReadElement(XmlElement root, string elementName, string value)
    {
      XmlNode node = root.SelectSingleNode(elementName);
      if (node == null)
        return value;
      return node.InnerText.Trim();
    }
  }
}
