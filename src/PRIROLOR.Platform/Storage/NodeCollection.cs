using System;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Nodes are kept in insertion order in InnerList and by lowercase name in hashTableName.
	/// Changes must go through Add, Remove or the index setter so both stay in step.
	/// </summary>
	public class NodeCollection : CollectionBase, IStorageNodeCollection
	{
		#region Constructor
		public NodeCollection(IStorageFolder parentFolder)
			: base()
		{
			this.parentFolder = parentFolder;
			hashTableName = new Hashtable();
		}
		#endregion // Construtor

		#region IStorageNodeCollection methods

		public virtual int Add(IStorageNode obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}
			// Remove the node if it is in the collection
			IStorageNode alreadyFoundNode = this[obj.Name];
			// Names are unique regardless of case: adding "Foo" after "foo" replaces it and
			// detaches the old node.
			if (alreadyFoundNode != null)
			{
				Remove(alreadyFoundNode);
			}
			obj.ParentNodeCollection = this;
			// Insert it in the hashtable
			hashTableName.Add(obj.Name.ToLower(CultureInfo.InvariantCulture), obj);
			// Returns the new node's index. After a replacement the node moves to the end.
			return InnerList.Add(obj);
		}

		public virtual void Remove(IStorageNode obj)
		{
			// Removing sets the ParentNodeCollection to null, ie. releasing the reference
			obj.ParentNodeCollection = null;
			// Removing a node that is not in the collection changes nothing.
			hashTableName.Remove(obj.Name.ToLower(CultureInfo.InvariantCulture));
			InnerList.Remove(obj);
		}

		IStorageNodeEnumerator IStorageNodeCollection.GetEnumerator()
		{
			return new NodeEnumerator(this);
		}

		///<summary>
		/// Index operator that returns the node that has the specified index
		///</summary>
		///
		public virtual IStorageNode this[int index]
		{
			get
			{
				return (IStorageNode)InnerList[index];
			}
			set
			{
				// The old key is removed first. Add throws if the new name belongs to a node at
				// another index.
				hashTableName.Remove(((IStorageNode)InnerList[index]).Name.ToLower(CultureInfo.InvariantCulture));
				hashTableName.Add(value.Name.ToLower(CultureInfo.InvariantCulture), value);
				InnerList[index] = value;
			}
		}

		///<summary>
		/// Index operator that returns the node that has the specified name
		///</summary>
		///
		/// <param name="name">The name to look for</param>
		/// 
		/// <returns>The node with the specified name, or null if it wasn't in the collection</returns>
		///
		public virtual IStorageNode this[string name]
		{
			get
			{
				return (IStorageNode)hashTableName[name.ToLower(CultureInfo.InvariantCulture)];
			}
		}

		///<summary>
		/// Index operator that returns the node that has the specified name and type
		///</summary>
		public virtual IStorageNode this[StorageNodeType nodeType, string name]
		{
			get
			{
				IStorageNode node = (IStorageNode)hashTableName[name.ToLower(CultureInfo.InvariantCulture)];
				// Returns null also when a node of that name has another type.
				if (node != null && node.Type == nodeType)
					return node;
				else
					return null;
			}
		}

		public class NodeEnumerator : IStorageNodeEnumerator
		{
			#region IStorageNodeEnumerator

			// Implementation of the IEnumerator interface
			public object Current
			{
				get
				{
					// Before the first MoveNext the position is -1, so Current throws.
					return (m_Collection.InnerList[m_Position]);
				}
			}

			public bool MoveNext()
			{
				// This compares against the live count, so nodes added during enumeration are
				// visited.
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

			IStorageNode IStorageNodeEnumerator.Current
			{
				get
				{
					return ((IStorageNode)m_Collection.InnerList[m_Position]);
				}
			}
			#endregion

			#region Local variables
			// Stores the collection to enumerate
			private NodeCollection m_Collection;

			// Stores the position in the enumeration
			int m_Position = -1;
			#endregion

			#region Constructor & destructor
			internal NodeEnumerator(NodeCollection Collection)
			{
				m_Collection = Collection;
			}
			#endregion
		}
		#endregion // IStorageNodeCollection methods

		#region Local variables
		// The folder this collection belongs to
		private IStorageFolder parentFolder;

		protected Hashtable hashTableName;
		#endregion
	}
}
