using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// Keeps annotations in order in the list and indexed by name in the hashtable; both must
	/// change together.
	/// </summary>
	public class DiskAnnotationCollection : CollectionBase, IStorageAnnotationCollection
	{
		/// <summary>Initialize a new instance of DiskAnnotationCollection</summary>
		public DiskAnnotationCollection() : base()
		{hashTableName = new Hashtable(); isDirty=false;}

		/// <summary>Initialize a new instance of DiskAnnotationCollection based on an array of annotations</summary>
		/// <param name="objects">The annotations from which the contents are copied</param>
		public DiskAnnotationCollection(IStorageAnnotation[] objects) : this()
		{
			for (int i=0;i<objects.Length;i++)
			{
				IStorageAnnotation obj = (IStorageAnnotation)objects[i];
				InnerList.Add(obj);
				hashTableName.Add(obj.Name,obj);
			}
			// A collection built from existing annotations counts as changed.
			isDirty=true;
		}

		public DiskAnnotationCollection(ArrayList objects) : this()
		{
			foreach (object obj in objects)
			{
				InnerList.Add((IStorageAnnotation)obj); // Keep the arraylist elements
				hashTableName.Add(((IStorageAnnotation)obj).Name,obj); // In a separate hashtable object
			}
			isDirty=true;
		}

		/// <summary>
		/// Sets or gets a flag marking the collection as dirty
		/// </summary>
		public bool Dirty
		{
			get
			{ return isDirty; }
			set
			{ isDirty = value; }
		}

		#region Public Methods

		/// <summary>
		/// Adds a DiskAnnotation to the end of the DiskAnnotationCollection.
		/// </summary>
		/// <param name="obj">The DiskAnnotation to be added to the end of the DiskAnnotationCollection.</param>
		/// <exception cref="ArgumentNullException">Thrown if specified object added is null</exception>
		/// <returns>The DiskAnnotationCollection index at which the DiskAnnotation has been added.</returns>
		public virtual int Add(IStorageAnnotation obj)
		{
			if (obj == null)
				throw new System.ArgumentNullException("obj","Object added must not be null");

			isDirty = true;
			// Added to the hashtable first, so a duplicate name throws ArgumentException and
			// leaves the list unchanged.
			hashTableName.Add(obj.Name,obj);
			return InnerList.Add(obj);
		}

		/// <summary>Removes the specified object from the collection</summary>
		/// <param name="obj">Object to be removed</param>
		public virtual void Remove(IStorageAnnotation obj)
		{
			// Marks the collection dirty even when the object was not present.
			InnerList.Remove(obj);
			hashTableName.Remove(obj.Name);
			isDirty = true;
		}

		/// <summary>Keeps the name index in step after the inherited Clear</summary>
		protected override void OnClearComplete()
		{
			hashTableName.Clear();
		}

		/// <summary>Keeps the name index in step after the inherited RemoveAt</summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			hashTableName.Remove(((IStorageAnnotation)value).Name);
		}
		#endregion

		IStorageAnnotationEnumerator IStorageAnnotationCollection.GetEnumerator()
		{
			return new DiskAnnotationEnumerator(this);
		}


		#region Public Indexers
		/// <summary>
		/// Indexer for getting/setting the reference of a DiskAnnotation
		/// object stored in the DiskAnnotationCollection
		/// </summary>
		/// <param name="index">The index no of the DiskAnnotation to be retrieved</param>
		/// <value>value is the index no of the DiskAnnotation to be set</value>
		public virtual IStorageAnnotation this[int index]
		{
			get
			{ return (IStorageAnnotation)InnerList[index]; }
			set
			{ hashTableName.Remove(((IStorageAnnotation)InnerList[index]).Name);
				// The new name must not belong to another entry, or Hashtable.Add throws after the
				// old key has already been removed.
				hashTableName.Add(value.Name,value);
				InnerList[index] = value; }
		}

		/// <summary>
		/// Indexer for getting the DiskAnnotation with given name
		/// Returns null if none with the name exists
		/// </summary>
		public virtual IStorageAnnotation this[string name]
		{
			// Exact, case-sensitive match; an unknown name gives null.
			get
			{ return (IStorageAnnotation)hashTableName[name]; }
		}
		#endregion

		#region HashTable Specific Implementation
		/// <summary>
		/// Hashtable for storing keys and objects in Hashtable format.
		/// This is used to makes object searching easier/faster. (The actual object data may be stored in the ArrayList).
		/// </summary>
		protected Hashtable hashTableName;
		private bool isDirty;
		#endregion

		#region DiskAnnotationCollection enumerator class
		public class DiskAnnotationEnumerator : IStorageAnnotationEnumerator
			{
				/// <summary>
				/// Starts before the first item; Current throws until MoveNext succeeds. Reads the
				/// live list, so changes made while enumerating are seen.
				/// </summary>
				private int m_Position = -1;
				private DiskAnnotationCollection m_Collection;

				internal DiskAnnotationEnumerator(DiskAnnotationCollection Collection)
				{
					m_Collection = Collection;
				}

				public object Current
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
						m_Position++;
						return true;
					}
					else
						return false;
				}

				public void Reset()
				{
					m_Position = -1;
				}

				IStorageAnnotation IStorageAnnotationEnumerator.Current
				{
					get{return (IStorageAnnotation)m_Collection.InnerList[m_Position];}
				}
			}
		#endregion
	}
}
