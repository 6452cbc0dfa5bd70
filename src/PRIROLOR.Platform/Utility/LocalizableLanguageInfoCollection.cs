using System;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>A collection of <see cref="ILocalizableLanguageInfo"/> objects, kept sorted (IComparable) and looked up by language name.</summary>
  public class LocalizableLanguageInfoCollection : ILocalizableLanguageInfoCollection
  {
    private ArrayList list = new ArrayList();

    /// <summary>Get or set the language at the index.</summary>
    public ILocalizableLanguageInfo this[int index]
    {
      get { return (ILocalizableLanguageInfo)list[index]; }
      set { list[index] = value; }
    }

    /// <summary>Get the language of the name ('null' if none); set replaces the language of the name or adds it.</summary>
    public ILocalizableLanguageInfo this[string name]
    {
      get
      {
        int index = IndexOf(name);
        return (index >= 0) ? (ILocalizableLanguageInfo)list[index] : null;
      }
      set
      {
        int index = IndexOf(name);
        if (index >= 0)
          list.RemoveAt(index);
        if (value != null)
          Add(value);
      }
    }

    /// <summary>Add the language in sorted order; returns its index.</summary>
    public int Add(ILocalizableLanguageInfo obj)
    {
      if (obj == null)
        throw new ArgumentNullException("obj");
      int index = 0;
      while (index < list.Count && obj.CompareTo(list[index]) >= 0)
        index++;
      list.Insert(index, obj);
      return index;
    }

    /// <summary>Remove the language.</summary>
    public void Remove(ILocalizableLanguageInfo obj)
    {
      list.Remove(obj);
    }

    public int Count { get { return list.Count; } }
    public bool IsSynchronized { get { return false; } }
    public object SyncRoot { get { return list.SyncRoot; } }

    public void CopyTo(Array array, int index)
    {
      list.CopyTo(array, index);
    }

    /// <summary>Get the collection enumerator.</summary>
    public ILocalizableLanguageInfoEnumerator GetEnumerator()
    {
      return new LocalizableLanguageInfoEnumerator(list.GetEnumerator());
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private int IndexOf(string name)
    {
      for (int index = 0; index < list.Count; index++)
      {
        if (String.Compare(name, ((ILocalizableLanguageInfo)list[index]).Name, StringComparison.OrdinalIgnoreCase) == 0)
          return index;
      }
      return -1;
    }

    /// <summary>Creates an empty collection.</summary>
    public LocalizableLanguageInfoCollection()
    { }

    /// <summary>Creates a collection of the languages (objects implementing ILocalizableLanguageInfo) in 'objs'.</summary>
    public LocalizableLanguageInfoCollection(ICollection objs)
    {
      foreach (object obj in objs)
      {
        if (!(obj is ILocalizableLanguageInfo))
          throw new InvalidOperationException("LocalizableLanguageInfoCollection constructor - All objects added to LocalizableLanguageInfoCollection must implement ILocalizableLanguageInfo");
        Add((ILocalizableLanguageInfo)obj);
      }
    }

    private class LocalizableLanguageInfoEnumerator : ILocalizableLanguageInfoEnumerator
    {
      private IEnumerator enumerator;

      public ILocalizableLanguageInfo Current { get { return (ILocalizableLanguageInfo)enumerator.Current; } }
      object IEnumerator.Current { get { return enumerator.Current; } }
      public bool MoveNext() { return enumerator.MoveNext(); }
      public void Reset() { enumerator.Reset(); }

      public LocalizableLanguageInfoEnumerator(IEnumerator enumerator)
      {
        this.enumerator = enumerator;
      }
    }
  }
}
