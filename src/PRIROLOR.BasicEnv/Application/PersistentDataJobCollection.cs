using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This class represents a collection of jobs.
	/// </summary>
	public class PersistentDataJobCollection : CollectionBase, IPersistentDataJobCollection
	{
		/// <summary>
		/// Keys are names lowered with the invariant culture, which makes lookups case-insensitive:
		/// "Job1" and "JOB1" share a key.
		/// </summary>
		protected Hashtable hashTableName;
		private IPersistentDataJob parentJob;

		#region PersistentData implementation:

		protected internal virtual int Add(IPersistentDataJob obj)
		{
			if(obj == null)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}

			((PersistentDataJob) obj).parentJobCollection = this;
			// Hashtable.Add throws on a duplicate key, so a second job with the same name
			// (ignoring case) is rejected before it is placed in the list.
			this.hashTableName.Add(obj.Name.ToLower(CultureInfo.InvariantCulture), obj);
			return InnerList.Add(obj);
		}

		protected internal virtual void Remove(IPersistentDataJob obj)
		{
			((PersistentDataJob) obj).parentJobCollection = null;
			this.hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			InnerList.Remove(obj);
		}

		/// <summary>
		/// Must be called while obj.Name still returns the old name, because that is the key
		/// removed. The list position is unchanged.
		/// </summary>
		protected internal virtual void Rename(IPersistentDataJob obj, string newName)
		{
			string oldKey = obj.Name.ToLower(CultureInfo.InvariantCulture);
			string newKey = newName.ToLower(CultureInfo.InvariantCulture);
			if (oldKey != newKey)
			{
				this.hashTableName.Add(newKey, obj);
				this.hashTableName.Remove(oldKey);
			}
		}

		public virtual IPersistentDataJobEnumerator GetEnumerator()
		{
			return new PersistentDataJobEnumerator(this);
		}

		public virtual IPersistentDataJob this[int index]
		{
			get
			{
				return (IPersistentDataJob) InnerList[index];
			}
			set
			{
				// The old job's key is removed and the new one added, so the name index keeps
				// matching the list.
				this.hashTableName.Remove(((IPersistentDataJob) InnerList[index]).Name.ToLower(CultureInfo.InvariantCulture));
				this.hashTableName.Add(value.Name.ToLower(CultureInfo.InvariantCulture), value);
				InnerList[index] = value;
			}
		}

		public virtual IPersistentDataJob this[string name]
		{
			get
			{
				// Returns null when no job has this name.
				string key = name.ToLower(CultureInfo.InvariantCulture);
				return (IPersistentDataJob) this.hashTableName[key];
			}
		}

		#endregion

		/// <summary>
		/// Create a new PersistentDataJobCollection.
		/// </summary>
		/// <param name="parentJob">The PersistentDataJob that is the parent of this collection of PersistentDataJob.</param>
		public PersistentDataJobCollection(IPersistentDataJob parentJob)
		{
			this.parentJob = parentJob;
			hashTableName = new Hashtable();
		}

		public PersistentDataJobCollection()
		{
			hashTableName = new Hashtable();
		}

		/// <summary>
		/// An enumerator that can iterate through the jobs.
		/// </summary>
		public class PersistentDataJobEnumerator : IPersistentDataJobEnumerator
		{
			#region IEnumerator Members

			object IEnumerator.Current 
			{
				get
				{
					return m_Collection.InnerList[m_Position];
				}
			} 

			/// <summary>
			/// Reads the live list on every call, so jobs added or removed during enumeration
			/// change what is returned.
			/// </summary>
			public bool MoveNext()
			{
				if (m_Position < m_Collection.InnerList.Count - 1)  
				{
					m_Position++;
					return true;
				}
				else
					return false;
			}

			public void Reset()
			{ 
				// The position is -1 before the first MoveNext, so reading Current at that point
				// fails on the list index.
				m_Position = -1;
			}

			public IPersistentDataJob Current 
			{
				get { return (IPersistentDataJob) m_Collection.InnerList[m_Position]; }
			}

			#endregion

			// Declare a local reference to the object that 
			// we are querying (in this case we are using
			// one object to query over to avoid cast exceptions 
			// that would possibly occur during runtime).
			private PersistentDataJobCollection m_Collection;

			// Constructor.
			internal PersistentDataJobEnumerator(PersistentDataJobCollection Collection)
			{
				m_Collection = Collection;
			}

			private int m_Position = -1;
		}
	}
}
