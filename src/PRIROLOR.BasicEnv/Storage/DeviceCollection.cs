using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// Ordered list of devices without a name index; duplicates are not rejected.
	/// </summary>
	public class DeviceCollection : CollectionBase, IStorageDeviceCollection
	{
		/// <summary>Initialize a new instance of DeviceCollection</summary>
		public DeviceCollection() : base()
		{}
	
		#region Public Methods
		
		/// <summary>Adds an IStorageDevice to the end of the DeviceCollection.</summary>
		/// <param name="obj">The IStorageDevice to be added to the end of the DeviceCollection.</param>
		/// <exception cref="ArgumentNullException">Thrown if specified object added is null</exception>
		/// <returns>The DeviceCollection index at which the IStorageDevice has been added.</returns>
		public virtual int Add(IStorageDevice obj)
		{
			if (obj == null)
				throw new System.ArgumentNullException("obj","Object added must not be null");
			return InnerList.Add(obj);
		}
		
		/// <summary>Removes the specified object from the collection</summary>
		/// <param name="obj">Object to be removed</param>
		public virtual void Remove(IStorageDevice obj)
		{
			InnerList.Remove(obj);
		}
		#endregion

		

		IStorageDeviceEnumerator IStorageDeviceCollection.GetEnumerator()
		{
			return new DeviceEnumerator(this);
		}

		#region Public Indexers
		/// <summary>
		/// Indexer for getting/setting the reference of an IStorageDevice
		/// object stored in the DeviceCollection
		/// </summary>
		/// <param name="index">The index no of the IStorageDevice to be retrieved</param>
		/// <value>value is the index no of the IStorageDevice to be set</value>
		public virtual IStorageDevice this[int index]
		{
			get
			{ return (IStorageDevice)InnerList[index]; }
			set
			{ InnerList[index] = value; }
		}

		/// <summary>
		/// Indexer for getting the IStorageDevice with given name
		/// Returns null if none with the name exists
		/// </summary>
		public virtual IStorageDevice this[string name]
		{
			get
			{
				// Case-insensitive match using the current culture's upper case; a linear scan
				// where the first match wins. A null name throws.
				name = name.ToUpper();
				int nDevs = InnerList.Count;
				for (int i=0;i<nDevs;i++)
				{
					IStorageDevice device = (IStorageDevice)InnerList[i];
					if (device.Name.ToUpper()==name)
						return device;
				}
				return null;
			}
		}
		#endregion

		#region DeviceCollection enumerator class
		public class DeviceEnumerator : IStorageDeviceEnumerator
		{
			/// <summary>
			/// Starts before the first device and reads the live list.
			/// </summary>
			private int m_Position = -1;
			private DeviceCollection m_Collection;

			internal DeviceEnumerator(DeviceCollection Collection)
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

			IStorageDevice IStorageDeviceEnumerator.Current
			{
				get{return (IStorageDevice)m_Collection.InnerList[m_Position];}
			}
		}
		#endregion
	}
}
