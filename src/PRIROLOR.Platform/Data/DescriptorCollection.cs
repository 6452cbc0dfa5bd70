using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Xml;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;


namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// A collection of IDescriptor objects
	/// </summary>
	// ProgId required by e.g. the BKToolNoIR.dll
	[ProgId("BKPlatform.DescriptorCollection")]
	[Guid("44348BD8-386A-4aa8-AFAF-D1AA9D42C95D")]
	[Description("A collection of IDescriptor objects")]
	[ClassInterface(ClassInterfaceType.None)]
	[Serializable]
	public class DescriptorCollection : CollectionBase, IDescriptorCollection, ISerializable, IBKXmlSerializable
	{
		///<summary>
		/// The serialization version
		///</summary>
		protected const string version = "1";

		//
		// GetObjectData
		//
		/// <summary>
		/// ISerializable implementation for .NET serialization
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Version
			info.AddValue("Version", version);

			// Count
			int nrDescriptors = InnerList.Count;
			// Count precedes the entries because the deserializing constructor reads it first to
			// know how many to fetch.
			info.AddValue("Count", nrDescriptors);

			// Descriptors
			for (int i = 0; i < nrDescriptors; i++)
			{
				// Keys are "Descriptor0", "Descriptor1" and so on, matching the names read back in
				// the deserializing constructor.
				info.AddValue("Descriptor" + i.ToString(), InnerList[i]);
			}
		}

		/// <summary>
		/// IBKXmlSerializable implementation for XML serialization
		/// </summary>
		public virtual void BKXmlSerialize( XmlTextWriter xmlTextWriter )
		{
			// Version
			BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Version", version );

			// Count
			int nrDescriptors = InnerList.Count;
			BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Count", nrDescriptors );

			// Descriptors
			for (int i = 0; i < nrDescriptors; i++)
			{
				// The XML constructor reads these back with ReadElementWithType under the same
				// names.
				BKXmlSerializationUtil.WriteElementWithType( xmlTextWriter, "Descriptor" + i.ToString(), InnerList[i] );
			}
		}

		//
		// Equals
		//
		/// <summary>
		/// Tests equality
		/// </summary>
		public override bool Equals(object obj)
		{
			// Same type?
			if( obj == null )
				return false;
			// Only the exact same runtime type can compare equal.
			if( obj.GetType() != GetType() )
				return false;
				
			// Same contents?
			DescriptorCollection rhs = (DescriptorCollection)obj;
			int nrDescriptors = InnerList.Count;
			if( nrDescriptors != rhs.InnerList.Count )
				return false;
			for (int i = 0; i < nrDescriptors; i++)
			{
				// The comparison depends on order, and null entries are handled by Object.Equals.
				if( !Object.Equals( InnerList[i], rhs.InnerList[i] ) )
					return false;
			}

			return true;
		}
		
		//
		// GetHashCode
		//
		/// <summary>
		/// Gets a hash code (highly recommended to override if overriding Equals)
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		///<summary>
		/// Event signaled when a descriptor is added to the collection
		///</summary>
		public virtual event DescriptorCollectionEventHandler Added;
		
		///<summary>
		/// Event signaled when a descriptor is removed from the collection
		///</summary>
		public virtual event DescriptorCollectionEventHandler Removed;
		
		//
		// Add
		//
		/// <summary>
		/// Adds an IDescriptor derived object to the collection
		/// </summary>
		public virtual int Add( IDescriptor obj )
		{
			// Valid?
			if (obj==null)
				throw new System.ArgumentNullException("obj","Object added must not be null");

			// Add, fire event
			int rc = InnerList.Add( obj );
			// Unlike DataDescriptorCollection.Add there is no duplicate check, so two descriptors
			// with the same Name or Type can both be added.
			OnAdded( obj );
			return rc;
		}

		//
		// Remove
		//
		/// <summary>
		/// Removes an IDescriptor derived object from the collection
		/// </summary>
		public virtual void Remove( IDescriptor obj )
		{
			InnerList.Remove( obj );
			OnRemoved( obj );
		}

		/// <summary>
		/// IDescriptorCollection GetEnumerator ...
		/// </summary>
		IDescriptorEnumerator IDescriptorCollection.GetEnumerator()
		{
			return new DescriptorEnumerator(this);
		}

		//
		// this[int] (indexer)
		//
		/// <summary>
		/// Gets and sets a Descriptor by its index
		/// </summary>
		/// <param name="index">zero indexed index of the Descriptor</param>
		public virtual IDescriptor this[int index]
		{
			get
			{
				// Setting by position bypasses the null check and the events.
				return (IDescriptor)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
		//
		// this[long] (indexer)
		//
		/// <summary>
		/// Gets a Descriptor with the corresponding type
		/// </summary>
		/// <param name="type">descriptor type</param>
		public virtual IDescriptor this[long type]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDescriptor descriptor = (IDescriptor)InnerList[i];
					// The first descriptor in list order with this Type wins.
					if( descriptor.Type == type )
					{
						return descriptor;
					}
				}
				return null;
			}
		}

		//
		// this[long, DataDescriptorCategory] (indexer)
		//
		/// <summary>
		/// Gets a Descriptor with the corresponding type and category
		/// </summary>
		/// <param name="type">descriptor type</param>
		/// <param name="category">descriptor category</param> 
		public virtual IDataDescriptor this[long type, DataDescriptorCategory category]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					// A plain IDescriptor that is not an IDataDescriptor is skipped, so the list
					// may hold both kinds.
					IDataDescriptor descriptor = InnerList[i] as IDataDescriptor;
					if( descriptor != null && descriptor.Type == type && descriptor.Category == category )
					{
						return descriptor;
					}
				}
				return null;
			}
		}
		
		//
		// this[long, DataDescriptorCategory, int] (indexer)
		//
		/// <summary>
		/// Gets a Descriptor by its type, category and index. If no descriptor is found null is returned.
		/// </summary>
		public virtual IDataDescriptor this[long type, DataDescriptorCategory category, int index]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = InnerList[i] as IDataDescriptor;
					if( descriptor != null && descriptor.Type == type && descriptor.Category == category && descriptor.Index == index)
					{
						return descriptor;
					}
				}
				return null;
			}
			set
			{
				if (value==null)
					throw new System.ArgumentNullException("this[...]","DataDescriptor added must not be null");

				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = InnerList[i] as IDataDescriptor;
					if( descriptor != null && descriptor.Type == type && descriptor.Category == category && descriptor.Index == index)
					{
						// The replacement keeps the position of the old entry. Removed fires
						// before Added.
						InnerList.Remove( descriptor );
						OnRemoved( descriptor );
						InnerList.Insert( i, value );
						OnAdded( value );
						return;
					}
				}
				OnAdded( value );
				InnerList.Add( value );
			}
		}

		//
		// this[long, DataDescriptorCategory, int, int] (indexer)
		//
		/// <summary>
		/// Gets a Descriptor by its by type, category, groupIndex and index
		/// </summary>
		public virtual IDataDescriptor this[long type, DataDescriptorCategory category, int groupIndex, int index]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = InnerList[i] as IDataDescriptor;
					if( descriptor != null && descriptor.Type == type && descriptor.Category == category && descriptor.GroupIndex == groupIndex && descriptor.Index == index)
					{
						return descriptor;
					}
				}
				return null;
			}
			set
			{
				if (value==null)
					throw new System.ArgumentNullException("this[...]","DataDescriptor added must not be null");

				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = InnerList[i] as IDataDescriptor;
					// This is the same four-part key as in DataDescriptorCollection.
					if( descriptor != null && descriptor.Type == type && descriptor.Category == category && descriptor.GroupIndex == groupIndex && descriptor.Index == index)
					{
						InnerList.Remove( descriptor );
						OnRemoved( descriptor );
						InnerList.Insert( i, value );
						OnAdded( value );
						return;
					}
				}
				InnerList.Add( value );
				OnAdded( value );
			}
		}

		
		//
		// this[string] (indexer)
		//
		/// <summary>
		/// Gets or sets a Descriptor by its name. On get: if no descriptor is found null is returned.
		/// On set: if no descriptor with that name is found the descriptor is added
		/// </summary>
		public virtual IDescriptor this[string name]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					// A direct cast is used, so every entry must implement IDescriptor.
					IDescriptor descriptor = (IDescriptor)InnerList[i];
					// Names are compared with exact, case-sensitive string equality, and the first
					// match wins. A null name matches a descriptor whose Name is null.
					if( descriptor.Name == name )
					{
						return descriptor;
					}
				}
				return null;
			}
			set
			{
				if (value==null)
					throw new System.ArgumentNullException("this[string]","Descriptor added must not be null");

				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDescriptor descriptor = (IDescriptor)InnerList[i];
					if( descriptor.Name == name )
					{
						// The replacement by name keeps the position of the old entry.
						InnerList.Remove( descriptor );
						OnRemoved( descriptor );
						InnerList.Insert( i, value );
						OnAdded( value );
						return;
					}
				}
				OnAdded( value );
				InnerList.Add( value );
			}
		}

		/// <summary>
		/// Called by Add when an object is added to the collection. Fires the Added event.
		/// </summary>
		protected virtual void OnAdded(IDescriptor descriptor)
		{
			if (Added != null)
    		{
    			Added(this,new DescriptorCollectionEventArgs(descriptor));
			}
		}

		/// <summary>
		/// Called by Remove when an object is removed from the collection.
		/// Fires the Removed event.
		/// </summary>
		protected virtual void OnRemoved(IDescriptor descriptor)
		{
			if (Removed != null)
    		{
    			Removed(this,new DescriptorCollectionEventArgs(descriptor));
			}
		}

		//
		// DescriptorCollection()
		// 
		/// <summary>
		/// Constructor for DescriptorCollection
		/// </summary>
		public DescriptorCollection()
		{
		}
		
		//
		// DescriptorCollection( IDescriptor[] )
		//
		/// <summary>
		/// Constructor for DescriptorCollection from an array of IDescriptor derived objects
		/// </summary>
		/// <param name="objects">An array of IDescriptor derived objects to add to the new collection</param>
		public DescriptorCollection(IDescriptor[] objects)
		{
			if( objects != null )
			{
				int nrObjects = objects.Length;
				for( int i = 0; i < nrObjects; i++ )
				{
					// Array items are added directly, with no null check and no Added event.
					InnerList.Add( objects[i] );
				}
			}
		}
		
		//
		// DescriptorCollection( ArrayList )
		//
		/// <summary>
		/// Constructor for DescriptorCollection from an ArrayList containing IDescriptor derived objects
		/// </summary>
		/// <param name="objects">An ArrayList containing IDescriptor derived objects to add to the new collection</param>
		public DescriptorCollection(ArrayList objects)
		{
			if( objects != null )
			{
				foreach( Object aObject in objects )
				{
					IDescriptor aDescriptor = aObject as IDescriptor;
					if( aDescriptor == null )
					{
						// The first element that does not implement IDescriptor throws
						// InvalidOperationException.
						throw new System.InvalidOperationException("All objects added to DescriptorCollection must implement IDescriptor");
					}
					InnerList.Add( aDescriptor );
				}
			}
		}
		
		//
		// DescriptorCollection( SerializationInfo, StreamingContext )
		//
		/// <summary>
		/// Constructor for DescriptorCollection from a SerialationInfo and StreamingContext for
		/// deserialization
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		public DescriptorCollection(SerializationInfo info, StreamingContext context) : this()
		{
			// Version
			string versionString = info.GetString("Version");
			// Any version other than "1" throws before Count is read.
			if( versionString == version )
			{
				// Count
				int nrDescriptors = info.GetInt32("Count");
				
				// Descriptors
				for (int i = 0; i < nrDescriptors; i++)
				{
					// Add does no duplicate check here, so repeated descriptors in the stream load
					// as they are.
					Add( (IDescriptor)info.GetValue("Descriptor" + i.ToString(), typeof(IDescriptor) ));
				}
			}
			else
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
					 String.Format( "Cannot .NET de-serialize 'DescriptorCollection' object - expected version: {0}, serialized data has version: {1}",
					 version, info.GetString("Version")));
			}
		}

		//
		// DescriptorCollection( BKXmlTextReader )
		//
		/// <summary>
		/// Constructor for DescriptorCollection from an BKXmlTextReader for XML deserialization
		/// </summary>
		/// <param name="xmlReader">BKXmlTextReader</param>
		public DescriptorCollection(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader) : this()
		{
			// Version
			string versionString = PRIROLOR.Platform.Utility.BKXmlSerializationUtil.ReadElementString( xmlReader, "Version");
			if( versionString == version )
			{
				// Count
				int nrDescriptors = BKXmlSerializationUtil.ReadElementInt32( xmlReader, "Count" );
				
				// Descriptors
				for (int i = 0; i < nrDescriptors; i++)
				{
					Add( (IDescriptor)BKXmlSerializationUtil.ReadElementWithType( xmlReader, "Descriptor" + i.ToString() ));
				}
			}
			else
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
					 String.Format( "Cannot IBKXmlSerializable de-serialize 'DescriptorCollection' object - expected version: {0}, serialized data has version: {1}",
					 version, versionString));
			}
		}


#region "Public classes"

		//
		// DescriptorEnumerator
		//
		/// <summary>
		/// The DescriptorEnumerator class implements IDescriptorEnumerator for DescriptorCollection
		/// </summary>
		public class DescriptorEnumerator : IDescriptorEnumerator
		{
			/// <summary>
			/// Gets the element in the collection at the current position of the enumerator.
			/// </summary>
			public Object Current
			{
				get
				{
					return m_Collection.InnerList[m_Position];
				}
			}

			/// <summary>
			/// Advances the enumerator to the next element in the collection.
			/// </summary>
			/// <returns>true if the enumerator was successfully advanced to the next element; false if there are no more elements</returns>
			public bool MoveNext()
			{
				// The live Count is checked on every call, so an empty collection returns false at
				// once.
				if (m_Position < m_Collection.InnerList.Count - 1)
				{
					m_Position++;
					return true;
				}
				else
					return false;
			}

			/// <summary>
			/// Sets the enumerator to its initial position (before the first element in the collection)
			/// </summary>
			public void Reset()
			{
				m_Position = -1;
			}
			
			/// <summary>
			/// IDescriptorEnumerator Current ...
			/// </summary>
			IDescriptor IDescriptorEnumerator.Current
			{
				get
				{
					return (IDescriptor)m_Collection.InnerList[m_Position];
				}
			}
			
			//
			// DescriptorEnumerator( IDescriptorCollection )
			//
			internal DescriptorEnumerator( DescriptorCollection Collection )
			{
				m_Collection = Collection;
			}

			private DescriptorCollection m_Collection = null;
			private int m_Position = -1;
		}
#endregion
	}
}
