using System;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// Base class for node collections.
	/// Provides a ordered collection of nodes
	/// </summary>
	public class NodeCollection : CollectionBase, IStorageNodeCollection
	{
		/// <summary>
		/// The node collection can enumerate the objects in the node collection
		/// </summary>
		public class NodeEnumerator : IStorageNodeEnumerator
		{
			/// <summary>
			/// -1 is before the first item. Reading Current before MoveNext fails on the list
			/// index.
			/// </summary>
			private int m_Position = -1;
			private NodeCollection m_Collection;

			/// <summary>
			/// The current item in the enumeration
			/// </summary>
			public object Current
			{
				get
				{
					return m_Collection.InnerList[m_Position];
				}
			}

			/// <summary>
			/// Move to the next item in the enumeration
			/// </summary>
			/// <returns>true if the enumerator has another value, false otherwise</returns>
			public bool MoveNext()
			{
				// The enumerator reads the live list, so changes made during enumeration are seen
				// rather than rejected.
				if(m_Position < (m_Collection.InnerList.Count - 1))
				{
					m_Position++;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Reset the enumerator
			/// </summary>
			public void Reset()
			{
				m_Position = -1;
			}
			
			/// <summary>
			/// The current item in the enumeration
			/// </summary>
			IStorageNode IStorageNodeEnumerator.Current
			{
				get
				{
					return (IStorageNode)m_Collection.InnerList[m_Position];
				}
			}


			/// <summary>
			/// Initializes the enumeration with the collection that this is generated from
			/// </summary>
			/// <param name="Collection">The collection that will be enumerated in this enumerator</param>
			internal NodeEnumerator(NodeCollection Collection)
			{
				m_Collection = Collection;
			}
		}
				
		#region Class variables
		private IStorageFolder parentFolder;
		/// <summary>
		/// Keys are lower-cased invariant names, and each key must mirror an entry in InnerList.
		/// </summary>
		protected Hashtable hashTableName;
		#endregion

		#region Node collection management methods
		/// <summary>
		/// Adds an object to the node collection. Replaces existing node
		/// </summary>
		/// <param name="obj">The node to add to the list</param>
		/// <returns>The index of the added element in the list</returns>
		/// <exception cref="ArgumentNullException">If the passed object is null</exception>
		public virtual int Add(IStorageNode obj)
		{
			if(obj == null)
				throw new ArgumentNullException("obj", "Object added must not be null");
						
			// Do we already have a node with this name?
			IStorageNode existingNode = this[obj.Name];

			// A node with the same name, ignoring case, is replaced. The old node is removed and
			// the new one is appended at the end, so its position changes.
			if(existingNode != null)
			{
				// remove it before adding it back
				Remove(existingNode);
			}
			
			obj.ParentNodeCollection = this;
			hashTableName.Add(obj.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture), obj);

			return InnerList.Add(obj);
		}
		
		/// <summary>
		/// Removes an object from the node collection
		/// </summary>
		/// <param name="obj">The node to remove from the list</param>
		public virtual void Remove(IStorageNode obj)
		{
			// The node is detached from this collection before its entries are removed.
			obj.ParentNodeCollection = null;
			hashTableName.Remove(obj.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
			InnerList.Remove(obj);
		}

		/// <summary>
		/// Obtain an enumerator for this collection
		/// </summary>
		/// <returns>An enumerator for the collection</returns>
		IStorageNodeEnumerator IStorageNodeCollection.GetEnumerator()
		{
			 return new NodeEnumerator(this);
		}

		#endregion

		#region Indexing implementation
		/// <summary>
		/// Indexer for the node collection - using index
		/// </summary>
		/// <param name="index">The index of the object to return</param>
		/// <returns>The indexed object</returns>
		public virtual IStorageNode this[int index]
		{
			get
			{
				return((IStorageNode)InnerList[index]);
			}
			set
			{
				// Hashtable.Add throws ArgumentException if the new name already belongs to
				// another entry.
				hashTableName.Remove(((IStorageNode)InnerList[index]).Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
				hashTableName.Add(value.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture), value);
				InnerList[index] = value;
			}
		}
		
		/// <summary>
		/// Indexer for the node collection - using name
		/// </summary>
		/// <returns>The indexed object or null if no object with the specified name is in the collection</returns>
		public virtual IStorageNode this[string name]
		{
			get
			{
				// name must not be null. A missing name returns null rather than throwing.
				return((IStorageNode)hashTableName[name.ToLower(System.Globalization.CultureInfo.InvariantCulture)]);
			}
		}

		/// <summary>
		/// Indexer for the node collection - using name
		/// </summary>
		/// <returns>The indexed object or null if no object with the specified name is in the collection</returns>
		/// <remarks>This version also takes the node type into account to make sure that a file object won't be returned
		/// as a folder object and vice versa</remarks>
		public virtual IStorageNode this[StorageNodeType nodeType, string name]
		{
			get
			{
				// Look up the hashtable in order to find the node with this name and type
				IStorageNode node = (IStorageNode)hashTableName[name.ToLower(System.Globalization.CultureInfo.InvariantCulture)];

				// A name that exists with a different type returns null.
				if ((node != null) && (node.Type == nodeType))
				{
					return node;
				}

				return null;
			}
		}
		#endregion

		
		public NodeCollection(IStorageFolder parentFolder)
		{
			this.parentFolder = parentFolder;
				
			// Setup the hashtable which we will use for the lookup
			hashTableName = new Hashtable();
		}
	}
}
