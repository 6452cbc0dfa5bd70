/*
 * Keeps relations both in list order and in a Hashtable keyed by the lowercase invariant-culture
 * name, so name lookup is case-insensitive and avoids scanning. Add, Remove, Rename and the index
 * setter each update both structures. Going around them through List leaves the two out of step.
 * Add and Remove also set or clear the relation's parentRelationCollection back-reference.
 */
using System;
using System.Collections;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// A strongly-typed collection of PersistentDataRelation objects.
	/// </summary>
	public class PersistentDataRelationCollection : CollectionBase, IPersistentDataRelationCollection
	{
        #region Constructor
        public PersistentDataRelationCollection(IPersistentDataProject parentProject)
        {
            this.parentProject = parentProject;
            hashTableName = new Hashtable();
        }

        public PersistentDataRelationCollection()
        {
            hashTableName = new Hashtable();
        }
        #endregion

        #region Fields
        private IPersistentDataProject parentProject;
        /// <summary>
        /// The key is obj.Name lowered with the invariant culture; the value is the relation
        /// itself.
        /// </summary>
        protected Hashtable hashTableName;
        #endregion

        #region Methods
        protected internal virtual int Add(IPersistentDataRelation obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "Object added must not be null");
			((PersistentDataRelation)obj).parentRelationCollection = this;
			// Hashtable.Add throws ArgumentException for a name already present in any case, e.g.
			// "Run1" after "RUN1"; because it runs before List.Add, the list stays unchanged.
			hashTableName.Add(obj.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture), obj);
			return List.Add(obj);
		}

		protected internal virtual void Remove(IPersistentDataRelation obj)
		{
			((PersistentDataRelation)obj).parentRelationCollection = null;
			// The key comes from obj.Name at removal time, so the name must match the key it was
			// added or renamed under.
			hashTableName.Remove(obj.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
			List.Remove(obj);
		}

		protected internal virtual void Rename(IPersistentDataRelation obj, string newName)
		{
			// Only the lookup key changes and the list position stays; obj.Name is read as the old
			// name, so call this before the relation reports its new name.
			hashTableName.Remove(obj.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
			hashTableName.Add(newName.ToLower(System.Globalization.CultureInfo.InvariantCulture), obj);
		}
        #endregion

        #region Properties
        public virtual IPersistentDataRelation this[int index]
		{
			get {return ((IPersistentDataRelation)(List[index]));}
			set
			{
				// Removes the outgoing entry's key and adds the incoming relation's key before
				// storing it in the list.
				hashTableName.Remove(((IPersistentDataRelation)List[index]).Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
				hashTableName.Add(value.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture), value);
				List[index] = value;
			}
		}

		public virtual IPersistentDataRelation this[string name]
		{
			get
			{
				// A missing name returns null, because Hashtable yields null for absent keys; a
				// null name throws.
				string lowerCaseName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				return (IPersistentDataRelation)hashTableName[lowerCaseName];
			}
		}
        #endregion

        #region IPersistentDataRelationCollection Members

        //
        // Gets enumerator for this collection
        //
        public virtual IPersistentDataRelationEnumerator GetEnumerator()
        {
            return new PersistentDataRelationEnumerator(this);
        }

        #region Strongly-typed enumerator
        /// <summary>
        /// Reads InnerList live, starting at position -1 before the first MoveNext; changes made
        /// during enumeration are not detected.
        /// </summary>
        public class PersistentDataRelationEnumerator : IPersistentDataRelationEnumerator
        {
            private PersistentDataRelationCollection m_Collection;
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
                // Advances only while another element exists; at the end, the position stays on
                // the last item.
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

            #region IPersistentDataRelationEnumerator Members

            public IPersistentDataRelation Current
            {
                get
                {
                    // Before MoveNext or after Reset the position is -1, and reading throws
                    // ArgumentOutOfRangeException.
                    return ((IPersistentDataRelation)(m_Collection.InnerList[m_Position]));
                }
            }
            #endregion

            internal PersistentDataRelationEnumerator(PersistentDataRelationCollection Collection)
            {
                m_Collection = Collection;
            }
        }
        #endregion
        #endregion
    }
}
