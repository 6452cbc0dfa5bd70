using System;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.Platform.Utility
{

	#region Class SettingsStorageProviderCollection - SettingsStorageProvider<Interface> collection
	/// <summary>
	/// The <see cref="SettingsStorageProviderCollection"/> class implements the 
	/// ISettingsStorageProviderCollection interface.<br/>
	/// One class inside the <see cref="SettingsStorageProviderCollection"/> implements
	/// the ISettingsStorageProviderEnumerator interface. Objects of this class is returned 
	/// by the GetEnumerator() methods in the <see cref="SettingsStorageProviderCollection"/>
	/// class.<br/>
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SettingsStorageProviderCollection : CollectionBase, ISettingsStorageProviderCollection
	{
		// *********************************************************************
		//
		#region Class SettingsStorageProviderCollection.XXXEnumerator
		/// <summary>
		/// SettingsStorageProviderCollection enumerator.
		/// </summary>
		/// <remarks>
		/// This class is implemented as a nested class inside the <see cref="SettingsStorageProviderCollection"/> class
		/// for sake of generation.<br/>
		/// </remarks>
		public class SettingsStorageProviderEnumerator : ISettingsStorageProviderEnumerator
		{
			/// <summary>
			/// The position.
			/// </summary>
			private int position = -1;
			/// <summary>
			/// The <see cref="SettingsStorageProviderCollection">Collection</see> being enumerated.
			/// </summary>
			private SettingsStorageProviderCollection collection;

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="collection"></param>
			internal SettingsStorageProviderEnumerator(SettingsStorageProviderCollection collection)
			{
				// The collection is held by reference, so later Add or Remove calls are seen by
				// this enumerator; position is not adjusted, hence the need to call Reset after a
				// change.
				this.collection = collection;
			}
			/// <summary>
			/// Get the next object in the <see cref="SettingsStorageProviderCollection">Collection</see>.
			/// </summary>
			/// <value>The next <see cref="ISettingsStorageProvider"/> object in the <see cref="SettingsStorageProviderCollection">Collection</see>.</value>
			public object Current
			{
				get
				{
					// Before the first MoveNext position is -1, and after a Remove it may be past
					// the end, so reading here then throws from the inner list.
					return (collection.InnerList)[position];
				}
			}
			/// <summary>
			/// Move to the next object.
			/// </summary>
			/// <returns><b>True</b> if there are more objects, otherwise <b>false</b>.</returns>
			public bool MoveNext()
			{
				// Stops at Count - 1, so an empty collection returns false on the first call and
				// position stays at -1.
				if (position < (collection.InnerList).Count - 1)
				{
					position++;
					return true;
				}
				return false;
			}
			/// <summary>
			/// Reset to before the begining of the collection of <see cref="ISettingsStorageProvider"/> objects.<br/>
			/// </summary>
			/// <remarks>
			/// If the <see cref="SettingsStorageProviderCollection">Collection</see> is changed by
			/// using one of its methods you need to reset before accessing this <see cref="SettingsStorageProviderCollection">Collection</see> again.
			/// </remarks>
			public void Reset()
			{
				position = -1;
			}
			/// <summary>
			/// Gets the current <see cref="ISettingsStorageProvider"/> object in the <see cref="SettingsStorageProviderCollection">Collection</see> being enumerated.
			/// </summary>
			ISettingsStorageProvider ISettingsStorageProviderEnumerator.Current
			{
				get
				{
					return (ISettingsStorageProvider)(collection.InnerList)[position];
				}
			}
		}
		#endregion // Class SettingsStorageProviderCollection.XXXEnumerator
		// *********************************************************************

		#region Public SettingsStorageProviderCollection methods and properties
		/// <summary>
		/// Add a <see cref="ISettingsStorageProvider"/> object to the <see cref="SettingsStorageProviderCollection">Collection</see> IList.
		/// </summary>
		/// <param name="obj">The <see cref="ISettingsStorageProvider"/> object to be added to the <see cref="SettingsStorageProviderCollection">Collection</see> IList</param>
		/// <exception cref="ArgumentNullException"><i>obj</i> is <b>null</b>.</exception>
		public virtual int Add(ISettingsStorageProvider obj)
		{
			// Only this method rejects null; the indexer setters and the array constructor store
			// whatever they are given.
			if (obj == null)
			{
				throw new ArgumentNullException("obj", "SettingsStorageProviderCollection.Add - Object added must not be null");
			}
			return InnerList.Add(obj);
		}

		/// <summary>
		/// Remove a <see cref="ISettingsStorageProvider"/> object from the <see cref="SettingsStorageProviderCollection">Collection</see> IList.
		/// </summary>
		/// <param name="obj">The <see cref="ISettingsStorageProvider"/> object to be removed from the <see cref="SettingsStorageProviderCollection">Collection</see> IList</param>
		public virtual void Remove(ISettingsStorageProvider obj)
		{
			// Removes only the first reference that compares equal; removing an absent object does
			// nothing.
			InnerList.Remove(obj);
		}

		/// <summary>
		/// Provide an enumerator.
		/// </summary>
		/// <returns>A <see cref="ISettingsStorageProviderEnumerator"/>.</returns>
		ISettingsStorageProviderEnumerator ISettingsStorageProviderCollection.GetEnumerator()
		{
			// Each call returns a fresh enumerator starting before the first item.
			return new SettingsStorageProviderEnumerator(this as SettingsStorageProviderCollection);
		}

		/// <summary>
		/// Gets an element.
		/// </summary>
		public virtual ISettingsStorageProvider this[int index] // the native C# indexer
		{
			get
			{
				return (ISettingsStorageProvider)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// Gets an element by its name.
		/// </summary>
		public virtual ISettingsStorageProvider this[string name] // the native C# indexer
		{
			get
			{
				// The count is taken once, so the lookup assumes the list is not changed while it
				// runs.
				for (int count = InnerList.Count, index = 0; index < count; index++)
				{
					ISettingsStorageProvider @object = (ISettingsStorageProvider)(InnerList[index]);
					// The comparison is case-sensitive with the invariant culture, so "Registry"
					// and "registry" name different providers.
					if (String.Compare(@object.Name, name, false, CultureInfo.InvariantCulture) == 0)
					{
						return @object;
					}
				}
				// An unknown name gives null rather than an exception.
				return null;
			}
			set
			{
				// Every provider with a matching name is replaced, not just the first; if none
				// matches, the value is dropped and nothing is added.
				for (int count = InnerList.Count, index = 0; index < count; index++)
				{
					ISettingsStorageProvider @object = (ISettingsStorageProvider)(InnerList[index]);
					if (String.Compare(@object.Name, name, false, CultureInfo.InvariantCulture) == 0)
					{
						InnerList[index] = value;
					}
				}
			}
		}
		#endregion // Public SettingsStorageProviderCollection methods and properties
		// *********************************************************************

		#region SettingsStorageProviderCollection constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		public SettingsStorageProviderCollection()
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="objs"></param>
		public SettingsStorageProviderCollection(ISettingsStorageProvider[] objs)
		{
			// A null array throws here; null items in it are added without any check.
			for (int i = 0; i < objs.Length; i++)
			{
				InnerList.Add(objs[i]);
			}
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="objs"></param>
		public SettingsStorageProviderCollection(ArrayList objs)
		{
			foreach(object obj in objs)
			{
				// A null item fails this check too, so one bad entry stops the constructor after
				// the earlier items are already added.
				if (!(obj is ISettingsStorageProvider))
				{
					throw new InvalidOperationException("SettingsStorageProviderCollection constructor - All objects added to SettingsStorageProviderCollection must implement ISettingsStorageProvider"); 
				}
				InnerList.Add(obj as ISettingsStorageProvider);
			}
		}
		#endregion // SettingsStorageProviderCollection constructors
		// *********************************************************************
	}
	#endregion // Class SettingsStorageProviderCollection - SettingsStorageProviderRegistry collection
	// *************************************************************************
}
