/*
 * Keeps a list of template folders on CollectionBase's inner list, with case-insensitive lookup by
 * name and a typed enumerator. Add and Remove are protected internal, so only the assembly and
 * subclasses change the contents through them.
 */
using System;
using System.Collections;
using System.Globalization;
using Microsoft.Win32;


using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Summary description for FolderCollection.
  /// </summary>
  public class PersistentDataTemplateFolderCollection : CollectionBase, IPersistentDataTemplateFolderCollection
  {
    /// <summary>
    /// Rejects null, so the name indexer can read Name on every entry added this way.
    /// </summary>
    protected internal virtual int Add(IPersistentDataTemplateFolder obj)
    {
      if (obj == null)
      {
        throw new ArgumentNullException("obj", "Object added must not be null");
      }
      return(InnerList.Add(obj));
    }

    /// <summary>
    /// Removes the first entry equal to obj; an absent obj leaves the list unchanged.
    /// </summary>
    protected internal virtual void Remove(IPersistentDataTemplateFolder obj)
    {
      InnerList.Remove(obj);
    }

    public virtual IPersistentDataTemplateFolderEnumerator GetEnumerator()
    {
      return new PersistentDataTemplateFolderEnumerator(this);
    }

    public virtual IPersistentDataTemplateFolder this[int index]
    {
      get { return((IPersistentDataTemplateFolder)InnerList[index]); }
      set { InnerList[index] = value; }
    }

    /// <summary>
    /// Searches the list in order, comparing names lowercased with the invariant culture, and
    /// returns the first match or null. A null name throws from ToLower.
    /// </summary>
    public virtual IPersistentDataTemplateFolder this[string name]
    {
      get
      {
        string lowerCaseName = name.ToLower(
          CultureInfo.InvariantCulture);
        int nCount = Count;
        for (int iPos = 0; iPos < nCount; iPos++)
        {
          if (this[iPos].Name.ToLower(CultureInfo.InvariantCulture) ==
            lowerCaseName)
          {
            return this[iPos];
          }
        }
        return null;
      }
    }

    #region Enumerator

    public class PersistentDataTemplateFolderEnumerator : IPersistentDataTemplateFolderEnumerator
    {
      #region Fields

      /// <summary>
      /// -1 places the enumerator before the first item; Current is valid only after MoveNext has
      /// returned true.
      /// </summary>
      private int m_Position = -1;
      private PersistentDataTemplateFolderCollection m_Collection;

      #endregion

      #region Constructors

      internal PersistentDataTemplateFolderEnumerator(
        PersistentDataTemplateFolderCollection Collection)
      {
        m_Collection = Collection;
      }

      #endregion

      #region Implementation of IEnumerator

      /// <summary>
      /// Reads the live list on every call, so items added during enumeration are visited, and
      /// removals can cause items to be skipped.
      /// </summary>
      public bool MoveNext()
      {
        if (m_Position < m_Collection.InnerList.Count - 1)
        {
          m_Position++;
          return (true);
        }
        else
        {
          return (false);
        }
      }

      public IPersistentDataTemplateFolder Current
      {
        get
        {
          return ((IPersistentDataTemplateFolder)
            m_Collection.InnerList[m_Position]);
        }
      }

      public void Reset()
      {
        m_Position = -1;
      }

      object IEnumerator.Current
      {
        get
        {
          return (m_Collection.InnerList[m_Position]);
        }
      }

      #endregion
    }

    protected internal PersistentDataTemplateFolderCollection()
    {
    }

    #endregion
  }
}
