/*
 * Keeps annotations in CollectionBase's list together with a Hashtable keyed by annotation name,
 * so the string indexer finds an entry without a scan. Add, Remove, the integer indexer setter and
 * both constructors that take items update the list and the table together, and the Clear and
 * RemoveAt hooks keep the table in step for the inherited operations. A dirty flag reports that
 * membership changed; DiskAnnotationGroup resets it after loading or saving.
 */
namespace PRIROLOR.Platform.Storage
{
	using System;
	using System.Collections;

	public class DiskAnnotationCollection : CollectionBase, IStorageAnnotationCollection
	{
		/// <summary>
		/// Keeps the dirty state of the collection.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// Keeps the names in the collection.
		/// </summary>
		protected Hashtable hashTableName;

		// ***************************************************************************
		// Public methods
		// ***************************************************************************
		public virtual int Add(IStorageAnnotation obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj", "Object added must not be null");

			// mark the list as dirty
			isDirty = true;

			// save it for fast lookups
			hashTableName.Add(obj.Name, obj);

			return InnerList.Add(obj);
		}

		public virtual void Remove(IStorageAnnotation obj)
		{
			// ArrayList.Remove works on InnerList directly, so OnRemoveComplete does not run, and
			// the table entry has to be removed here by name.
			InnerList.Remove(obj);
			hashTableName.Remove(obj.Name);
			isDirty = true;
		}

		protected override void OnClearComplete()
		{
			// keep the name index in step after the inherited Clear
			hashTableName.Clear();
		}

		/// <summary>
		/// Runs after the inherited RemoveAt; value is the removed item, and its name is dropped
		/// from the table.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			// keep the name index in step after the inherited RemoveAt
			hashTableName.Remove(((IStorageAnnotation) value).Name);
		}

		// ***************************************************************************
		// Enumerator
		// ***************************************************************************
		public class DiskAnnotationEnumerator : IStorageAnnotationEnumerator, IEnumerator
		{
			private int m_Position = -1;
			private DiskAnnotationCollection m_Collection;

			internal DiskAnnotationEnumerator(DiskAnnotationCollection Collection) 
			{
				m_Collection = Collection;
			}

			// ***************************************************************************
			// Methods
			// ***************************************************************************
			public object Current {
				get {
					return m_Collection.InnerList[m_Position];
				}
			}

			public bool MoveNext()
			{
				if (m_Position < m_Collection.InnerList.Count - 1) {
					m_Position++;
					return true;
				}
				else {
					return false;
				}
			}

			public void Reset()
			{
				m_Position = -1;
			}

			// ***************************************************************************
			// Methods
			// ***************************************************************************
			IStorageAnnotation IStorageAnnotationEnumerator.Current {
				get {
					return (IStorageAnnotation) m_Collection.InnerList[m_Position];
				}
			}
		}

		IStorageAnnotationEnumerator IStorageAnnotationCollection.GetEnumerator()
		{
			return new DiskAnnotationEnumerator(this);
		}

		// ***************************************************************************
		// Indexers
		// ***************************************************************************
		public virtual IStorageAnnotation this[int index] {
			get {
				return (IStorageAnnotation) InnerList[index];
			}
			// The old entry's name is removed before the new one is added, so replacing an
			// annotation with one of the same name does not trip the duplicate check.
			set {
				// remove the name
				hashTableName.Remove(((IStorageAnnotation) InnerList[index]).Name);
				// add the new one
				hashTableName.Add(value.Name, value);

				InnerList[index] = value;
			}
		}

		public virtual IStorageAnnotation this[string name] {
			get {
				// An exact, case-sensitive key lookup; a missing name yields null from the
				// Hashtable, and the cast passes that null through.
				return (IStorageAnnotation) hashTableName[name];
			}
		}

		// ***************************************************************************
		// Constructors
		// ***************************************************************************
		public DiskAnnotationCollection()
		{
			this.hashTableName = new Hashtable();
			this.isDirty = false;
		}

		/// <summary>
		/// A repeated name among the items throws from Hashtable.Add partway through construction;
		/// a successful build is marked dirty, unlike the empty constructor.
		/// </summary>
		public DiskAnnotationCollection(IStorageAnnotation[] objects)
		{
			this.hashTableName = new Hashtable();

			for(int i=0; i<objects.Length; i++) {
				IStorageAnnotation obj = objects[i];
				this.InnerList.Add(obj);
				this.hashTableName.Add(obj.Name, obj);
			}

			this.isDirty = true;
		}

		public DiskAnnotationCollection(ArrayList objects)
		{
			this.hashTableName = new Hashtable();

			// foreach casts each element, so an ArrayList holding anything other than an
			// IStorageAnnotation throws InvalidCastException.
			foreach(IStorageAnnotation obj in objects) {
				InnerList.Add(obj);
				this.hashTableName.Add(obj.Name, obj);
			}

			this.isDirty = true;
		}

		// ***************************************************************************
		// Public methods
		// ***************************************************************************
		public bool Dirty {
			get {
				return isDirty;
			}
			set {
                isDirty = value;
            }
		}
	}
}
