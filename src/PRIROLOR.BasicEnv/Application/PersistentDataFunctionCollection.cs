/*
 * Holds the functions of one project in memory. An ArrayList keeps their order and index
 * positions, and a Hashtable keyed by the invariant lower-case name gives case-insensitive lookup.
 * Add, Remove, Rename and the index setter change the map under lockCollection so its keys match
 * the listed functions. Add and Remove also set or clear each function's parentFunctionCollection.
 */
using System;
using System.Globalization;
using System.Collections;

using PRIROLOR.BasicEnv;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This class is the inmemory (not persistent) list of functions.
	/// </summary>
	public class PersistentDataFunctionCollection : CollectionBase , IPersistentDataFunctionCollection
	{
		/// <summary>
		/// Guards InnerList and hashTableName. The enumerator does not take it.
		/// </summary>
		protected object lockCollection = new object();
        /// <summary>
        /// Shared across all instances. Both constructors raise it by one, and nothing here lowers
        /// it.
        /// </summary>
        public static int counter = 0;
        /// <summary>
        /// Lower-cased name to function. "Func1" and "FUNC1" share the key "func1", so they cannot
        /// coexist.
        /// </summary>
        protected System.Collections.Hashtable hashTableName;

		/// <summary>
		/// Walks InnerList by index without locking. Reading Current before the first MoveNext or
		/// after Reset uses index -1, which the list's indexer rejects with
		/// ArgumentOutOfRangeException.
		/// </summary>
		public class PersistentDataFunctionEnumerator : IPersistentDataFunctionEnumerator 
		{
			PersistentDataFunctionCollection m_Collection;
			int m_Position = -1;

			internal PersistentDataFunctionEnumerator(PersistentDataFunctionCollection Collection)
			{
				m_Collection = Collection;
			}

			public IPersistentDataFunction Current 
			{
                get { return (IPersistentDataFunction)m_Collection.InnerList[m_Position]; }
			}
			object IEnumerator.Current 
			{
                get { return m_Collection.InnerList[m_Position]; }
			}

			public bool MoveNext()
			{
				if(m_Position < m_Collection.InnerList.Count - 1)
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
        }


		public PersistentDataFunctionCollection(IPersistentDataProject parentProject)
		{
            counter++;
            this.parentProject = parentProject;
            hashTableName = new System.Collections.Hashtable();
		}

		public PersistentDataFunctionCollection()
		{
            counter++;
            parentProject = null;
            hashTableName = new System.Collections.Hashtable();
		}

		IPersistentDataProject parentProject;

		/// <summary>
		/// The map insert comes before the list insert. A name already present in any letter case
		/// therefore throws ArgumentException and leaves the list unchanged. The cast means only
		/// PersistentDataFunction objects can be added.
		/// </summary>
		protected internal virtual int Add(IPersistentDataFunction obj)
		{
			if(obj == null)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}
			lock(lockCollection)
			{
                ((PersistentDataFunction)obj).parentFunctionCollection = this;

                hashTableName.Add(obj.Name.ToLower(CultureInfo.InvariantCulture), obj);

				return InnerList.Add(obj);
			}
		}

		/// <summary>
		/// Reorders only the list. The map is keyed by name, so it needs no change.
		/// </summary>
		public virtual void Sort(IComparer comparer)
		{
			lock(lockCollection)
			{
				InnerList.Sort(comparer);
			}
		}
		
		protected internal virtual void Remove(IPersistentDataFunction obj)
		{
			lock(lockCollection)
			{
                ((PersistentDataFunction)obj).parentFunctionCollection = null;
                hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));

				InnerList.Remove(obj);
			}
		}

        /// <summary>
        /// Moves only the map key. It must run while obj.Name still holds the old name, because
        /// that name finds the old key. On a clash the old key is restored and the exception
        /// rethrown.
        /// </summary>
        protected internal virtual void Rename(IPersistentDataFunction obj, string newName)
        {
            lock (lockCollection)
            {
                string oldKey = obj.Name.ToLower(CultureInfo.InvariantCulture);
                hashTableName.Remove(oldKey);
                try
                {
                    hashTableName.Add(newName.ToLower(CultureInfo.InvariantCulture), obj);
                }
                catch (ArgumentException)
                {
                    hashTableName[oldKey] = obj;
                    throw;
                }
            }
        }


		public virtual IPersistentDataFunctionEnumerator GetEnumerator()
		{
            return new PersistentDataFunctionCollection.PersistentDataFunctionEnumerator(this);
		}

		// Simulate properties in C#
		public virtual IPersistentDataFunction this[int index]
		{
            get { lock (lockCollection) return (IPersistentDataFunction)InnerList[index]; }
			// Swaps the replaced function's key for the new function's key. If the new name
			// already exists, the old key is put back and nothing is replaced.
			set 
			{	
				lock(lockCollection) 
				{
                    IPersistentDataFunction oldValue = (IPersistentDataFunction)InnerList[index];
                    string oldKey = oldValue.Name.ToLower(CultureInfo.InvariantCulture);
                    hashTableName.Remove(oldKey);

                    try
                    {
                        hashTableName.Add(value.Name.ToLower(CultureInfo.InvariantCulture), value);
                    }
                    catch (ArgumentException)
                    {
                        hashTableName[oldKey] = oldValue;
                        throw;
                    }

					InnerList[index] = value;
				}
			}
		}

		// Simulate properties in C#
		public virtual IPersistentDataFunction this[string name]
		{
            // Case-insensitive lookup. A missing name returns null, because that is what the
            // Hashtable indexer returns for an absent key.
            get 
            {
                lock(lockCollection)
                {
                    string tmpName;

                    tmpName = name.ToLower(CultureInfo.InvariantCulture);

                    return (IPersistentDataFunction)hashTableName[tmpName];
                }
            }
		}
	}

}
