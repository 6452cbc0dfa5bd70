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
	/// A collection of DataDescriptor objects
	/// </summary>
	// ProgId required by e.g. the BKToolNoIR.dll
	[ProgId("BKPlatform.DataDescriptorCollection")]
	[Guid("0A8772F3-26D9-406d-AE5A-19FADAF0EF52")]
	[Description("A collection of IDataDescriptor objects")]
	[ClassInterface(ClassInterfaceType.None)]
	[Serializable]
	public class DataDescriptorCollection : CollectionBase, IDataDescriptorCollection, ISerializable, IBKXmlSerializable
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
			int nrDataDescriptors = InnerList.Count;
			// Count is written before the entries because the deserializing constructor reads
			// Count first and then fetches exactly that many numbered entries.
			info.AddValue("Count", nrDataDescriptors);

			// Descriptors
			for (int i = 0; i < nrDataDescriptors; i++)
			{
				// Keys are "DataDescriptor0", "DataDescriptor1" and so on, in list order. The
				// deserializing constructor reads the same names, so renaming them breaks loading
				// of saved data.
				info.AddValue("DataDescriptor" + i.ToString(), InnerList[i]);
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
			int nrDataDescriptors = InnerList.Count;
			BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Count", nrDataDescriptors );

			// DataDescriptors
			for (int i = 0; i < nrDataDescriptors; i++)
			{
				// The XML constructor reads these back with ReadElementWithType under the same
				// numbered element names.
				BKXmlSerializationUtil.WriteElementWithType( xmlTextWriter, "DataDescriptor" + i.ToString(), InnerList[i] );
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
			// An exact runtime type match is required, so a subclass instance never equals a base
			// instance, even with the same contents.
			if( obj.GetType() != GetType() )
				return false;
				
			// Same contents?
			DataDescriptorCollection rhs = (DataDescriptorCollection)obj;
			int nrDataDescriptors = InnerList.Count;
			if( nrDataDescriptors != rhs.InnerList.Count )
				return false;
			for (int i = 0; i < nrDataDescriptors; i++)
			{
				// The comparison depends on order: the same descriptors in a different order
				// compare unequal. Object.Equals also copes with a null entry on either side.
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
		/// Event signaled when a data descriptor is added to the collection
		///</summary>
		public virtual event DataDescriptorCollectionEventHandler Added;
		
		///<summary>
		/// Event signaled when a data descriptor is removed from the collection
		///</summary>
		public virtual event DataDescriptorCollectionEventHandler Removed;
		
		//
		// Add
		//
		/// <summary>
		/// Adds an IDataDescriptor derived object to the collection
		/// </summary>
		public virtual int Add( IDataDescriptor obj )
		{
			// Valid?
			if (obj==null)
				throw new System.ArgumentNullException("obj","Object added must not be null");
			// A duplicate is the same Type, Category, GroupIndex and Index. The lookup is a linear
			// scan, so each Add is O(n) and loading n entries is O(n²).
			if( this[obj.Type, obj.Category, obj.GroupIndex, obj.Index] != null )
				throw new System.ArgumentException("DataDescriptor already exists in collection");

			// Add, fire event
			int rc = InnerList.Add( obj );
			// Added fires only after the item is in the list, so handlers already find it in the
			// collection.
			OnAdded( obj );
			return rc;
		}
		
		///<summary>
		/// Adds a descriptor to the collection except for the case where a descriptor of that name already exists
		/// in which case the already existing descriptor is replaced by the new descriptor
		///</summary>
		public virtual void AddReplace( IDataDescriptor obj )
		{
			// Valid?
			if (obj==null)
				throw new System.ArgumentNullException("obj","Object added must not be null");

			// Replace
			this[obj.Type, obj.Category, obj.GroupIndex, obj.Index] = obj;
		}
		
		//
		// Remove
		//
		/// <summary>
		/// Removes an IDataDescriptor derived object from the collection
		/// </summary>
		public virtual void Remove( IDataDescriptor obj )
		{
			// ArrayList.Remove takes out only the first entry that Equals the argument.
			InnerList.Remove( obj );
			OnRemoved( obj );
		}

		/// <summary>
		/// IDataDescriptorCollection GetEnumerator ...
		/// </summary>
		IDataDescriptorEnumerator IDataDescriptorCollection.GetEnumerator()
		{
			// The enumerator reads the live list and takes no snapshot.
			return new DataDescriptorEnumerator(this);
		}

		//
		// this[int] (indexer)
		//
		/// <summary>
		/// Gets and sets a DataDescriptor by its index
		/// </summary>
		/// <param name="index">zero indexed index of the DataDescriptor</param>
		public virtual IDataDescriptor this[int index]
		{
			get
			{
				return (IDataDescriptor)InnerList[index];
			}
			set
			{
				// Setting by position writes straight to the list, with no null check, no
				// duplicate check and no events.
				InnerList[index] = value;
			}
		}

		//
		// this[long, DataDescriptorCategory] (indexer)
		//
		/// <summary>
		/// Gets a DataDescriptor with the corresponding type and category
		/// </summary>
		/// <param name="type">data descriptor type</param>
		/// <param name="category">data descriptor category</param> 
		public virtual IDataDescriptor this[long type, DataDescriptorCategory category]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = (IDataDescriptor)InnerList[i];
					// The first match in list order wins. Several descriptors may share type and
					// category and differ only in index.
					if( descriptor.Type == type && 
						descriptor.Category == category )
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
		/// Gets and sets a DataDescriptor by its type, category and index
		/// </summary>
		public virtual IDataDescriptor this[long type, DataDescriptorCategory category, int index]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = (IDataDescriptor)InnerList[i];
					if( descriptor.Type == type && 
						descriptor.Category == category &&
						descriptor.Index == index )
					{
						return descriptor;
					}
				}
				return null;
			}
			set
			{
				if (value==null)
					throw new System.ArgumentNullException("this[...]","Descriptor added must not be null");

				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = (IDataDescriptor)InnerList[i];
					if( descriptor.Type == type && 
						descriptor.Category == category &&
						descriptor.Index == index )
					{
						// Remove followed by Insert(i, ...) keeps the replaced descriptor's
						// position. Removed fires before Added.
						InnerList.Remove( descriptor );
						OnRemoved( descriptor );
						InnerList.Insert( i, value );
						OnAdded( value );
						return;
					}
				}
				// When nothing matches, the value is appended at the end.
				InnerList.Add( value );
				OnAdded( value );
			}
		}

		//
		// this[long, DataDescriptorCategory, int, int] (indexer)
		//
		/// <summary>
		/// Gets a DataDescriptor by its by type, category, groupIndex and index
		/// </summary>
		public virtual IDataDescriptor this[long type, DataDescriptorCategory category, int groupIndex, int index]
		{
			get
			{
				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = (IDataDescriptor)InnerList[i];
					if( descriptor.Type == type && 
						descriptor.Category == category &&
						descriptor.GroupIndex == groupIndex &&
						descriptor.Index == index )
					{
						return descriptor;
					}
				}
				return null;
			}
			set
			{
				if (value==null)
					throw new System.ArgumentNullException("this[...]","Descriptor added must not be null");

				int nrDescriptors = InnerList.Count;
				for( int i = 0; i < nrDescriptors; i++ )
				{
					IDataDescriptor descriptor = (IDataDescriptor)InnerList[i];
					// This is the same four-part key that Add uses for its duplicate check.
					if( descriptor.Type == type && 
						descriptor.Category == category &&
						descriptor.GroupIndex == groupIndex &&
						descriptor.Index == index )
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

		/// <summary>
		/// Called by Add and AddReplace when an object is added to the collection.
		/// Fires the Added event.
		/// </summary>
		protected virtual void OnAdded(IDataDescriptor descriptor)
		{
			// An event with no subscribers is null, and invoking it would throw
			// NullReferenceException.
			if (Added != null)
    		{
    			Added(this,new DataDescriptorCollectionEventArgs(descriptor));
			}
		}

		/// <summary>
		/// Called by Remove when an object is removed from the collection.
		/// Fires the Removed event.
		/// </summary>
		protected virtual void OnRemoved(IDataDescriptor descriptor)
		{
			if (Removed != null)
    		{
    			Removed(this,new DataDescriptorCollectionEventArgs(descriptor));
			}
		}

		//
		// DataDescriptorCollection()
		// 
		/// <summary>
		/// Constructor for DataDescriptorCollection
		/// </summary>
		public DataDescriptorCollection()
		{
		}
		
		//
		// DataDescriptorCollection( IDataDescriptor[] )
		//
		/// <summary>
		/// Constructor for DataDescriptorCollection from an array of IDataDescriptor derived objects
		/// </summary>
		/// <param name="objects">An array of IDataDescriptor derived objects to add to the new collection</param>
		public DataDescriptorCollection(IDataDescriptor[] objects)
		{
			if( objects != null )
			{
				int nrObjects = objects.Length;
				for( int i = 0; i < nrObjects; i++ )
				{
					// Array items go straight to InnerList: no null check, no duplicate check and
					// no Added event.
					InnerList.Add( objects[i] );
				}
			}
		}
		
		//
		// DataDescriptorCollection( ArrayList )
		//
		/// <summary>
		/// Constructor for DataDescriptorCollection from an ArrayList containing IDataDescriptor derived objects
		/// </summary>
		/// <param name="objects">An ArrayList containing IDataDescriptor derived objects to add to the new collection</param>
		public DataDescriptorCollection(ArrayList objects)
		{
			if( objects != null )
			{
				foreach( Object aObject in objects )
				{
					// Every element must implement IDataDescriptor. The first one that does not
					// throws InvalidOperationException.
					IDataDescriptor aDataDescriptor = aObject as IDataDescriptor;
					if( aDataDescriptor == null )
					{
						throw new System.InvalidOperationException("All objects added to DataDescriptorCollection must implement IDataDescriptor");
					}
					InnerList.Add( aDataDescriptor );
				}
			}
		}
		
		//
		// DataDescriptorCollection( SerializationInfo, StreamingContext )
		//
		/// <summary>
		/// Constructor for DataDescriptorCollection from a SerialationInfo and StreamingContext for
		/// deserialization
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		public DataDescriptorCollection(SerializationInfo info, StreamingContext context) : this()
		{
			// Version
			string versionString = info.GetString("Version");
			// The version must equal "1" exactly. Any other value throws before Count is read.
			if( versionString == version )
			{
				// Count
				int nrDataDescriptors = info.GetInt32("Count");
				
				// DataDescriptors
				for (int i = 0; i < nrDataDescriptors; i++)
				{
					// Entries are loaded through Add, so a duplicate key in the stream throws
					// ArgumentException. No Added subscriber can be attached yet inside a
					// constructor.
					Add( (IDataDescriptor)info.GetValue("DataDescriptor" + i.ToString(), typeof(IDataDescriptor) ));
				}
			}
			else
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
					 String.Format( "Cannot .NET de-serialize 'DataDescriptorCollection' object - expected version: {0}, serialized data has version: {1}",
					 version, info.GetString("Version")));
			}
		}

		//
		// DataDescriptorCollection( BKXmlTextReader )
		//
		/// <summary>
		/// Constructor for DataDescriptorCollection from an BKXmlTextReader for XML deserialization
		/// </summary>
		/// <param name="xmlReader">BKXmlTextReader</param>
		public DataDescriptorCollection(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader) : this()
		{
			// Version
			string versionString = PRIROLOR.Platform.Utility.BKXmlSerializationUtil.ReadElementString( xmlReader, "Version");
			// As in binary loading, any version other than "1" throws.
			if( versionString == version )
			{
				// Count
				int nrDataDescriptors = BKXmlSerializationUtil.ReadElementInt32( xmlReader, "Count" );
				
				// DataDescriptors
				for (int i = 0; i < nrDataDescriptors; i++)
				{
					// Entries are loaded through Add, so a duplicate four-part key in the XML
					// throws ArgumentException.
					Add( (IDataDescriptor)BKXmlSerializationUtil.ReadElementWithType( xmlReader, "DataDescriptor" + i.ToString() ));
				}
			}
			else
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
					 String.Format( "Cannot IBKXmlSerializable de-serialize 'DataDescriptorCollection' object - expected version: {0}, serialized data has version: {1}",
					 version, versionString));
			}
		}


#region "Public classes"

		//
		// DataDescriptorEnumerator
		//
		/// <summary>
		/// The DataDescriptorEnumerator class implements IDataDescriptorEnumerator for DataDescriptorCollection
		/// </summary>
		public class DataDescriptorEnumerator : IDataDescriptorEnumerator
		{
			/// <summary>
			/// Gets the element in the collection at the current position of the enumerator.
			/// </summary>
			public Object Current
			{
				get
				{
					// Before the first MoveNext, or after Reset, the position is -1 and the
					// ArrayList indexer throws ArgumentOutOfRangeException.
					return m_Collection.InnerList[m_Position];
				}
			}

			/// <summary>
			/// Advances the enumerator to the next element in the collection.
			/// </summary>
			/// <returns>true if the enumerator was successfully advanced to the next element; false if there are no more elements</returns>
			public bool MoveNext()
			{
				// The live Count is checked on every call. On an empty collection Count - 1 is -1,
				// so the first call returns false. With 3 items the positions run 0, 1, 2 and the
				// fourth call returns false.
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
			/// IDataDescriptorEnumerator Current ...
			/// </summary>
			IDataDescriptor IDataDescriptorEnumerator.Current
			{
				get
				{
					return (IDataDescriptor)m_Collection.InnerList[m_Position];
				}
			}
			
			//
			// DataDescriptorEnumerator( IDataDescriptorCollection )
			//
			internal DataDescriptorEnumerator( DataDescriptorCollection Collection )
			{
				m_Collection = Collection;
			}

			private DataDescriptorCollection m_Collection = null;
			/// <summary>
			/// -1 means before the first element.
			/// </summary>
			private int m_Position = -1;
		}
#endregion
	}
}
