using System;
using System.Collections;


namespace PRIROLOR.Platform.Storage
{
	/*----------------------Class MediaCollection--------------------------------*/

	/// <summary> A collection for IStorageMedia objects.</summary>
	public class MediaCollection : CollectionBase, IStorageMediaCollection
	{
		/// <summary>
		/// Constructor that starts out empty.
		/// </summary>
		public MediaCollection()
		{
		}

		/// <summary>
		/// Constructor that creates a collection from an array of storage media objects.
		/// </summary>
		/// <param name="objects">An array of storage medias.</param>
		public MediaCollection(IStorageMedia[] objects)
		{
			// A MediaCollection instance is being instantiated with objects in the array
			for (int i=0;i<objects.Length;i++)
			{
				InnerList.Add(objects[i]);
			}
		}

		/// <summary>
		/// Constructor that creates a collection from an ArrayList.
		/// </summary>
		/// <param name="objects">An ArrayList from which copy will be made.</param>
		public MediaCollection(ArrayList objects) 
		{	
			// A MediaCollection instance is being instantiated with objects in the ArrayList
			foreach ( IStorageMedia objectValue in objects ) 
			{
				// The typed foreach casts each element, so a non-IStorageMedia entry throws
				// InvalidCastException, leaving earlier entries already added.
				InnerList.Add( objectValue);
			}
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="obj">IStorageMedia object to be added.</param>
		/// <returns></returns>
		public virtual int Add(IStorageMedia obj)
		{
			// Add occurs when an IStorageMedia is added into the collection
			if(null == obj)
			{
				throw new ArgumentNullException("obj", "Object added must not be null");
			}
			// Returns the zero-based index of the new item, for example 3 when three items were
			// already held.
			return InnerList.Add(obj);
		}
		
		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="obj">IStorageMedia to be removed.</param>
		public virtual void Remove(IStorageMedia obj)
		{
			// Remove occurs when an Istorage media is removed from the collection
			InnerList.Remove(obj);
		}

		/// <summary>
		/// Retrieves an enumerator for this collection.
		/// </summary>
		/// <returns>IStorageMediaEnumerator.</returns>
		IStorageMediaEnumerator IStorageMediaCollection.GetEnumerator()
		{
			// This instance of MediaCollection class returns an IstorageMediaEnumerator
			return new MediaEnumerator(this);
		}
		/// <summary>
		/// Index must lie from 0 to Count - 1; anything else makes the underlying ArrayList throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public virtual IStorageMedia this[int index] 
		{
			get 
			{
				return((IStorageMedia)InnerList[index]);
			}
			set 
			{
				// The Index property remembers the value of the integer index
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// A type-safe enumerator class for the media collection.
		/// </summary>
		public class MediaEnumerator : IStorageMediaEnumerator, IEnumerator
		{
			//Declaring an instance of media collection 
			private MediaCollection m_Collection;

			//Declaring an integer variable which stores the position
			private int m_Position=-1;

			/// <summary>
			/// Initializes a new instance of the MediaEnumerator class.
			/// </summary>
			/// <param name="Collection">The collection.</param>
			internal MediaEnumerator (MediaCollection Collection)
			{
				//Assigning the paramter Collection to the class member variable m_Collection
				m_Collection = Collection;
			}

			/// <summary>
			/// Gets the current item from the collection.
			/// </summary>
			public object Current
			{
				// This instance of MediaEnumerator returns the collection at the corresponding position
				get { return(m_Collection.InnerList[m_Position]); }
			}

			/// <summary>
			/// Moves to the next item in the collection.
			/// </summary>
			/// <returns>False if there are no more items in the collection.</returns>
			public bool MoveNext()
			{
				// With three items the position goes -1, 0, 1, 2 and then stays at 2 returning
				// false. An empty collection returns false at once, since -1 is not less than -1.
				// The live list is read on each call, so changes during enumeration are not
				// detected.
				if (m_Position < m_Collection.InnerList.Count - 1) 
				{	
					//if the position of the counter is not at the end of the collection
					//then the counter moves to the next element in the collectioon
					//and returns true.
					m_Position++;
					return true;
				}
				else 
				{
					//if the position of the counter is at the end of the collection then the
					//counter returns false.
					return false;
				}
			}

			/// <summary>
			/// Resets the position within the collection.
			/// </summary>
			public void Reset()
			{
				//Reset starts the enumeration at the beginning.
				m_Position = -1;
			}

			/// <summary>
			/// Gets the current item from the collection.
			/// </summary>
			IStorageMedia IStorageMediaEnumerator.Current
			{
				// This instance of MediaEnumerator returns the collection at the corresponding position
				get 
				{ 
					// Before the first MoveNext or after Reset the position is -1, and reading it
					// throws ArgumentOutOfRangeException.
					return((IStorageMedia)m_Collection.InnerList[m_Position]); 
				}
			}
		}
	}
}
