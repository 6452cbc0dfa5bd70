using System;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Represents a collection of LocalizableLanguageInfo objects that implement the <see cref="ILocalizableLanguageInfo"/> interface.</summary>
  public interface ILocalizableLanguageInfoCollection : ICollection
  {
    /// <summary>Get or set the <see cref="ILocalizableLanguageInfo"/> object specified by its index.</summary>
    /// <remarks>If this is the set case and an object was previously inserted at this index then the value of the object's removed in the process.</remarks>
    new ILocalizableLanguageInfo this [int index] { get; set; }
    /// <summary>Get or set the <see cref="ILocalizableLanguageInfo"/> object specified by its name.</summary>
    /// <remarks>If this is the set case and an object was previously inserted at this name then the value of the object's removed in the process.</remarks>
    ILocalizableLanguageInfo this [string name] { get; set; }
    /// <summary>Add an object to the collection in the sorted order (array list is sorted using IComparable interface).</summary>
    int Add(ILocalizableLanguageInfo obj);
    /// <summary>Remove a specified object from the collection.</summary>
    void Remove(ILocalizableLanguageInfo obj);
    /// <summary>Get the collection enumerator.</summary>
    new ILocalizableLanguageInfoEnumerator GetEnumerator();
  }
}
