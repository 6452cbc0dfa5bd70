/*
 * Holds templates in insertion order without a name index, so lookup by name scans the list
 * case-insensitively. Unlike the relation collection, duplicate names are allowed, and Sort
 * reorders the underlying list in place.
 */
using System;
using System.Collections;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// A strongly-typed collection of PersistentDataTemplate objects.
	/// </summary>
	public class PersistentDataTemplateCollection : CollectionBase, IPersistentDataTemplateCollection
	{
        #region Methods
        protected internal virtual int Add(IPersistentDataTemplate obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "Object added must not be null");
			// Only null is rejected; the same template or the same name may be added twice.
			return List.Add(obj);
		}

		protected internal virtual void Remove(IPersistentDataTemplate obj)
		{
			List.Remove(obj);
		}
        #endregion

        #region Properties
        public virtual IPersistentDataTemplate this[int index]
		{
			get {return ((IPersistentDataTemplate)(List[index]));}
			set {List[index] = value;}
		}

		public virtual IPersistentDataTemplate this[string name]
		{
			get
			{
				// Linear scan where the first template whose lowered name matches wins, e.g. "day"
				// finds "DAY" if no earlier entry matches; an absent name returns null and a null
				// name throws.
				string lowerCaseName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				for (int i = base.Count, j = 0; j < i; j ++)
					if (this[j].Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == lowerCaseName)
						return this[j];

				return null;
			}
		}

		public virtual void Sort(IComparer comparer)
		{
			// Sorts InnerList directly with the given comparer, bypassing CollectionBase's change
			// hooks; integer indexes and enumeration then follow the new order.
			InnerList.Sort(comparer);
		}
        #endregion

        #region IPersistentDataTemplateCollection Members

        //
        // Gets enumerator for this collection
        //
        public virtual IPersistentDataTemplateEnumerator GetEnumerator()
        {
            return new PersistentDataTemplateEnumerator(this);
        }

        #region Strongly-typed enumerator
        /// <summary>
        /// Uses the same live, position-based enumeration as the relation enumerator: -1 before
        /// MoveNext, and no detection of changes.
        /// </summary>
        public class PersistentDataTemplateEnumerator : IPersistentDataTemplateEnumerator
        {
            private PersistentDataTemplateCollection m_Collection;
            private int m_Position = -1;

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get
                {
                    return m_Collection.InnerList[m_Position];
                }
            }

            public bool MoveNext()
            {
                if (m_Position < m_Collection.InnerList.Count - 1)
                {
                    m_Position += 1;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public void Reset()
            {
                m_Position = -1;
            }

            #endregion

            #region IPersistentDataTemplateEnumerator Members

            public IPersistentDataTemplate Current
            {
                get
                {
                    return ((IPersistentDataTemplate)(m_Collection.InnerList[m_Position]));
                }
            }
            #endregion

            internal PersistentDataTemplateEnumerator(PersistentDataTemplateCollection Collection)
            {
                m_Collection = Collection;
            }
        }
        #endregion
        #endregion
    }
}
