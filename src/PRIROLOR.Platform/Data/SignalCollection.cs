using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Globalization;
using System.ComponentModel;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// A collection of ISignal objects
	/// </summary>
	// ProgId required by e.g. the BKToolNoIR.dll
	[ProgId("BKPlatform.SignalCollection")]
	[Guid("9E216520-B3FC-4ae3-9856-A99408712EFD")]
	[Description("A collection of ISignal objects")]
	[ClassInterface(ClassInterfaceType.None)]
	public class SignalCollection : CollectionBase, ISignalCollection
	{
		//
		// Add
		//
		/// <summary>
		/// Adds an ISignal derived object to the collection
		/// </summary>
		public virtual int Add( ISignal signal )
		{
			// Valid?
			if (signal==null)
				throw new System.ArgumentNullException("signal","Object added must not be null");

			// Add
			return InnerList.Add( signal );
		}
		
		//
		// Remove
		//
		/// <summary>
		/// Removes an ISignal derived object from the collection
		/// </summary>
		public virtual void Remove( ISignal signal )
		{
			// Removing a signal fires no event, and nothing happens if the signal is absent.
			InnerList.Remove( signal );
		}

		/// <summary>
		/// Returns a ISignalEnumerator for this collection.
		/// </summary>
		ISignalEnumerator ISignalCollection.GetEnumerator()
		{
			return new SignalEnumerator(this);
		}

		//
		// this[int] (indexer)
		//
		/// <summary>
		/// Gets and sets a Signal by its index
		/// </summary>
		/// <param name="index">zero indexed index of the Signal</param>
		public virtual ISignal this[int index]
		{
			get
			{
				return (ISignal)InnerList[index];
			}
			set
			{
				// Setting by position does no null check, so a null here makes name lookups fail.
				InnerList[index] = value;
			}
		}

		//
		// this[string] (indexer)
		//
		/// <summary>
		/// Gets a Signal by its name (ignore case , ignore culture) and returns null if not found
		/// </summary>
		public virtual ISignal this[string name]
		{
			get
			{
				// Search case-insensitive but can't include the ICompare argument in Contains()
				if (name==null)
					return null;
				// A null name returns null instead of throwing.
				int number = InnerList.Count;
				// Both sides are lowered with the invariant culture, so "Ch1" matches "CH1"
				// whatever the thread culture is.
				string lowerCaseName = name.ToLower(CultureInfo.InvariantCulture);
				for (int i=0;i<number;i++)
				{
					// The first signal in list order whose lowered Name matches wins.
					if (this[i].Name.ToLower(CultureInfo.InvariantCulture)==lowerCaseName)
					{
						return this[i];
					}
				}
				return null;
			}
		}

		//
		// SignalCollection()
		// 
		/// <summary>
		/// Constructor for SignalCollection
		/// </summary>
		public SignalCollection()
		{
		}
		
		//
		// SignalCollection( ISignal[] )
		//
		/// <summary>
		/// Constructor for SignalCollection from an array of ISignal derived objects
		/// </summary>
		/// <param name="signals">An array of ISignal derived objects to add to the collection</param>
		public SignalCollection(ISignal[] signals)
		{
			if( signals != null )
			{
				int number = signals.Length;
				for( int i = 0; i < number; i++ )
				{
					// Array items are added directly without the null check that Add performs.
					InnerList.Add( signals[i] );
				}
			}
		}
		
		//
		// SignalCollection( ArrayList )
		//
		/// <summary>
		/// Constructor for SignalCollection from an ArrayList containing ISignal derived objects
		/// </summary>
		/// <param name="signals">An ArrayList containing ISignal objects</param>
		public SignalCollection(ArrayList signals)
		{
			if( signals != null )
			{
				foreach( Object obj in signals )
				{
					ISignal signal = obj as ISignal;
					if( signal == null )
					{
						// This throws ArrayTypeMismatchException, not the
						// InvalidOperationException the descriptor collections use.
						throw new System.ArrayTypeMismatchException("Objects stored in a SignalCollection must support ISignal");
					}
					InnerList.Add( signal );
				}
			}
		}
		
#region "Public classes"

		//
		// SignalEnumerator
		//
		/// <summary>
		/// The SignalEnumerator class implements ISignalEnumerator for SignalCollection
		/// </summary>
		public class SignalEnumerator : ISignalEnumerator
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
				// On an empty collection Count - 1 is -1, so the first call returns false.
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
			/// ISignalEnumerator Current ...
			/// </summary>
			ISignal ISignalEnumerator.Current
			{
				get
				{
					return (ISignal)m_Collection.InnerList[m_Position];
				}
			}
			
			//
			// SignalEnumerator( ISignalCollection )
			//
			internal SignalEnumerator( SignalCollection Collection )
			{
				m_Collection = Collection;
			}

			private SignalCollection m_Collection = null;
			private int m_Position = -1;
		}
#endregion
	}
}
