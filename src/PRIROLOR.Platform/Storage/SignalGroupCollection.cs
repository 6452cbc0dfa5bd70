using System;
using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// A Strongly-typed collection of storage signal groups.
	/// </summary>
	public class SignalGroupCollection : System.Collections.CollectionBase, IStorageSignalGroupCollection
	{		
		/// <summary>Add an object to the collection</summary>
		public virtual int Add(IStorageSignalGroup obj)
		{
			// Null is refused here, but the index setter and both array constructors do not check
			// for it.
			if(obj == null)	
				throw new ArgumentNullException("obj", "Object added must not be null");
			return (InnerList.Add(obj));
		}//Add

		/// <summary>Remove a particular object from the collection</summary>
		public virtual void Remove(IStorageSignalGroup obj)
		{
			InnerList.Remove(obj);
		}//Remove
		
		/// <summary>Get a strongly-typed enumerator for the contained object</summary>
		IStorageSignalGroupEnumerator IStorageSignalGroupCollection.GetEnumerator() //Needed to access to typed enumerator
		{
			return (new SignalGroupCollection.SignalGroupEnumerator(this));
		}//GetEnumerator
		

		/// <summary>Member typed signal group setter and getter</summary>
		public virtual IStorageSignalGroup this[int index]
		{
			get{ return (IStorageSignalGroup)InnerList[index]; }
			set{ InnerList[index]=value; }
		}//this[int index]=

		/// <summary>Member typed signal group setter and getter (by name) </summary>
		public virtual IStorageSignalGroup this[string name]
		{
			get
			{
				int count =Count;
				// Linear search; with duplicate names the first match wins, and null means no
				// match.
				for(int i=0; i<count; ++i)
					if(this[i].Name == name)
						return this[i];
				return null;
			}
		}//this[string name]
		
		/// <summary>Class constructor</summary>
		public SignalGroupCollection() {}

		/// <summary>Class constructor from array</summary>
		public SignalGroupCollection(IStorageSignalGroup[] objects)
		{
			// A null array throws on Length.
			for(int i =0; i<objects.Length; i++)
				InnerList.Add(objects[i]);
		}//constructor

		/// <summary>Class constructor from array list.</summary>
		public SignalGroupCollection(ArrayList objects)
		{
			// Each element is cast while iterating, so a list holding another type throws
			// InvalidCastException.
			foreach(IStorageSignalGroup group in objects)
				InnerList.Add(group);
		}//constructor

		/// <summary>Strongly-typed enumerator for this collection</summary>
		public class SignalGroupEnumerator : IStorageSignalGroupEnumerator
		{
			/// <summary>The enumerator collection object</summary>
			private SignalGroupCollection m_Collection;
			
			/// <summary>The current position index.</summary>
			private int m_Position = -1;
			
			/// <summary>GetCurrent strongly-typed</summary>
			public object Current { get{ return m_Collection.InnerList[m_Position]; } }
				
			/// <summary>IStorageSignalGroupEnumerator.GetCurrent strongly-typed</summary>
			IStorageSignalGroup IStorageSignalGroupEnumerator.Current {get{return (IStorageSignalGroup) m_Collection.InnerList[m_Position];}}

			/// <summary>Move the enumerator to the next record/index</summary>
			public bool MoveNext()
			{
				// The position stays on the last element once the end is reached, so repeated
				// calls keep returning false.
				if(m_Position < m_Collection.InnerList.Count-1)
				{
					m_Position++;
					return true;
				}
				else
					return false;
			}//MoveNext

			/// <summary>Move the enumerator back to the beginning of the array</summary>
			public void Reset()
			{
				// Before the first MoveNext or after Reset, reading Current throws because the
				// index is -1.
				m_Position = -1;
			}//Reset
			
			/// <summary>Constructor of enumerator, store the collection object here</summary>
			internal SignalGroupEnumerator(SignalGroupCollection Collection)
			{
				m_Collection = Collection;
			}//SignalGroupEnumerator
		}//class SignalGroupEnumerator
	}//class SignalGroupCollection
}//namespace
