/*
 * Holds storage devices in the list inherited from CollectionBase and lets callers reach them by
 * position, by name or through a typed enumerator. Add and Remove work on InnerList directly, and
 * the enumerator and both indexers read that same list, so a change made during enumeration is
 * seen by the next MoveNext or Current.
 */
namespace PRIROLOR.Platform.Storage
{
	using System;
	using System.Collections;

	public class DeviceCollection : CollectionBase, IStorageDeviceCollection
	{
		// ***************************************************************************
		// Public methods
		// ***************************************************************************
		public virtual int Add(IStorageDevice obj)
		{
			// A null device is refused so that the name indexer, which reads Name on every entry,
			// can rely on entries that were added through Add.
			if (obj == null)
				throw new ArgumentNullException("obj", "Object added must not be null");

			return InnerList.Add(obj);
		}

		public virtual void Remove(IStorageDevice obj)
		{
			InnerList.Remove(obj);
		}

		// ***************************************************************************
		// Enumerator
		// ***************************************************************************
		public class DeviceEnumerator : IStorageDeviceEnumerator, IEnumerator
		{
			/// <summary>
			/// Starts one before the first item, so reading Current before the first MoveNext
			/// indexes -1 and the list throws.
			/// </summary>
			private int m_Position = -1;
			private DeviceCollection m_Collection;

			internal DeviceEnumerator(DeviceCollection Collection) 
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
				// Advances only while a next item exists: with two devices the position goes to 0,
				// then to 1, and the third call returns false and leaves it at 1.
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
			IStorageDevice IStorageDeviceEnumerator.Current {
				get {
					return (IStorageDevice) m_Collection.InnerList[m_Position];
				}
			}
		}

		IStorageDeviceEnumerator IStorageDeviceCollection.GetEnumerator()
		{
			return new DeviceEnumerator(this);
		}

		// ***************************************************************************
		// Indexers
		// ***************************************************************************
		public virtual IStorageDevice this[int index] {
			get {
				return (IStorageDevice) InnerList[index];
			}
			set {
				InnerList[index] = value;
			}
		}

		public virtual IStorageDevice this[string name] {
			get {
				// Both sides are upper-cased, so the match ignores case; the scan is linear,
				// returns the first match and returns null when nothing matches.
				string upper = name.ToUpper();
				int count = InnerList.Count;
				for (int i=0; i<count;i++) {
					IStorageDevice device = (IStorageDevice) InnerList[i];
					if (device.Name.ToUpper() == upper)
						return device;
				}

				return null;
			}
		}

		// ***************************************************************************
		// Constructors
		// ***************************************************************************
		public DeviceCollection()
		{}
	}
}
