/*
 * A typed list of IPersistentDataAnnotation objects built on CollectionBase's inner list, with its
 * own enumerator and a lookup by name. The enumerator keeps no copy: it reads the collection's
 * inner list by position each time, so changes made during enumeration show up in what it returns.
 * Add and Remove are protected internal, while both indexers are public. The name lookup is a
 * linear scan that ignores case.
 */
using System;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application
{
   public class PersistentDataAnnotationCollection : CollectionBase, PRIROLOR.BasicEnv.Application.IPersistentDataAnnotationCollection
   {
      public class PersistentDataAnnotationEnumerator : IPersistentDataAnnotationEnumerator
      {
        private PersistentDataAnnotationCollection m_Collection;

        internal PersistentDataAnnotationEnumerator(PersistentDataAnnotationCollection Collection)
        {
          m_Collection = Collection;
        }

        /// <summary>
        /// Starts at -1 so the first MoveNext lands on index 0; reading Current before that indexes
        /// -1 and the list throws.
        /// </summary>
        private int m_Position = -1;

        #region IEnumerator member

        object IEnumerator.Current { get { return m_Collection.InnerList[m_Position]; } }
        public bool MoveNext()
        {
          // With Count 3 the position goes 0, 1, 2; at 2 the test 2 < 2 fails, so MoveNext returns
          // false and the position stays on the last item.
          if (m_Position < m_Collection.InnerList.Count - 1)
          {
            m_Position++;
            return true;
          }

          return false;
        }

        public void Reset()
        {
          m_Position = -1;
        }

        #endregion

        #region IPersistentDataAnnotationEnumerator member

        public IPersistentDataAnnotation Current {
          get
          {
            return (IPersistentDataAnnotation)m_Collection.InnerList[m_Position];
          }
        }
        #endregion
      }

      #region Implementation of IEnumerable
      public virtual IPersistentDataAnnotationEnumerator GetEnumerator()
      {
         return new PersistentDataAnnotationEnumerator(this);
      }

      #endregion

      /// <summary>
      /// Add a new object to the colletion
      /// </summary>
      protected internal virtual int Add(IPersistentDataAnnotation obj)
      {

      if (obj == null)
        throw new ArgumentNullException("obj", "Object added must not be null" );

         // Returns the index the object was stored at, which is the count before the call.
         return InnerList.Add(obj);
      }

      /// <summary>
      /// Remove an object from the colletion
      /// </summary>
      protected internal virtual void Remove(IPersistentDataAnnotation obj)
      {
         InnerList.Remove(obj);
      }


      #region Indexer

      public virtual IPersistentDataAnnotation this[int index]
      {
         get { return (IPersistentDataAnnotation) InnerList[index]; }
         set { InnerList[index] = value; }
      }

      public virtual IPersistentDataAnnotation this[string name]
      {
        get
        {
          // Both sides are lowercased with the invariant culture, so "Title" matches "TITLE"; a
          // null name throws here.
          string id = name.ToLower(CultureInfo.InvariantCulture);

          int count = Count;
          // Returns the first match, so with duplicate names the later ones are never reached;
          // null when none match.
          for (int i = 0; i < count; ++i) if (this[i].Name.ToLower(CultureInfo.InvariantCulture) == id) return this[i];

          return null;
        }
      }
      #endregion


   }
}
