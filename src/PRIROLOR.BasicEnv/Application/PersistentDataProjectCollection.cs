/*
 * Keeps projects in the CollectionBase list and also in a Hashtable keyed by each name lowercased
 * with the invariant culture, for case-insensitive lookup by name. Add, Remove, Rename and the int
 * indexer setter update both stores together. The clear and remove hooks keep the table in step
 * when CollectionBase's own methods change the list. The enumerator walks the list by position.
 */
using System;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application
{
	public class PersistentDataProjectCollection : CollectionBase, IPersistentDataProjectCollection
	{


		public class PersistentDataProjectEnumerator : IPersistentDataProjectEnumerator
		{
			/// <summary>
			/// Starts before the first item, so MoveNext must be called before Current.
			/// </summary>
			int m_Position = -1;
			PersistentDataProjectCollection m_Collection;

			
			internal
			PersistentDataProjectEnumerator(PersistentDataProjectCollection Collection)
			{
				m_Collection = Collection;
			}



			object System.Collections.IEnumerator.Current
			{
				get { return m_Collection.InnerList[m_Position]; }
			}
			

			public
			bool MoveNext()
			{
				// With Count 3 this moves through positions 0, 1 and 2, then returns false.
				if( m_Position < m_Collection.InnerList.Count - 1)
				{
					m_Position++;
					return true;
				}
				return false;
			}


			public
			void Reset() 
			{
				m_Position = -1;
			}


			public
			IPersistentDataProject Current
			{
				get 
				{
					return (IPersistentDataProject)m_Collection.InnerList[m_Position];
				}
			}
			
		}
		
		


		IPersistentDataJob parentJob = null;

	
		protected
		System.Collections.Hashtable hashTableName;

		
		protected
		internal virtual
		int Add(IPersistentDataProject obj)
		{ 
			if(obj == null)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}

			((PersistentDataProject) obj).parentProjectCollection = this;
			
			// Hashtable.Add throws on a duplicate key, so names differing only in case clash, and
			// the throw comes before the list is changed.
			hashTableName.Add(obj.Name.ToLower(CultureInfo.InvariantCulture),obj);
			
			return InnerList.Add(obj);
		}
		
		
		protected
		internal virtual
		void Remove(IPersistentDataProject obj)
		{
			((PersistentDataProject) obj).parentProjectCollection = null;
			
			hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			
			InnerList.Remove(obj);            
		}
		  
		  
		protected
		internal virtual
		void Rename(IPersistentDataProject obj, string newName)
		{	
			// Must be called while obj.Name still holds the old name; a change of case alone
			// leaves the key unchanged.
			string oldKey = obj.Name.ToLower(CultureInfo.InvariantCulture);
			string newKey = newName.ToLower(CultureInfo.InvariantCulture);
			if (oldKey != newKey)
			{
				// Adding the new key first means a clashing name throws before the old key is
				// lost.
				hashTableName.Add(newKey,obj);
				hashTableName.Remove(oldKey);
			}
		}


		public virtual
		IPersistentDataProjectEnumerator GetEnumerator()
		{
			return new PersistentDataProjectEnumerator(this);
		}
		
		
		
		public virtual
		IPersistentDataProject this[int index] 
		{
			get 
			{
				return (IPersistentDataProject) InnerList[index];
			}
			set 
			{
				hashTableName.Remove( ((IPersistentDataProject)InnerList[index]).Name.ToLower(CultureInfo.InvariantCulture));
				hashTableName.Add( value.Name.ToLower(CultureInfo.InvariantCulture), value);
				
				InnerList[index] = value;
			}
		}



		public virtual
		IPersistentDataProject this[string name] 
		{
			get 
			{
				// Lowercasing the argument makes the lookup case-insensitive; an unknown name
				// yields null.
				return (IPersistentDataProject) hashTableName[name.ToLower(CultureInfo.InvariantCulture)];
			}
		}




		public virtual
		void Sort(IComparer comparer)
		{
			// Only the list order changes; the name keys do not depend on position.
			InnerList.Sort(comparer);
		}


		protected override
		void OnClearComplete()
		{
			hashTableName.Clear();
		}


		protected override
		void OnRemoveComplete(int index, object value)
		{
			// Runs after removals made through CollectionBase's own members, which bypass the
			// Remove method above.
			hashTableName.Remove(((IPersistentDataProject)value).Name.ToLower(CultureInfo.InvariantCulture));
		}
		
		
		
		public
		PersistentDataProjectCollection(IPersistentDataJob parentJob)
		{
			this.parentJob = parentJob;
			
			hashTableName = new Hashtable();
		}
		
	
		public
		PersistentDataProjectCollection()
		{
			hashTableName = new Hashtable();    
		}
	}
	
	
}
