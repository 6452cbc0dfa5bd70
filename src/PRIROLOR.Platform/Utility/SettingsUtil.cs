using System;
using System.Globalization;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Provides support methods for setting sources and setting types.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	class SettingsUtil
	{
		/// <summary>
		/// Don't use this constructor. Use the static methods directly
		/// </summary>
		private SettingsUtil()
		{
		}

		/// <summary>
		/// Returns the default collection of SettingsStorages relevant for the
		/// specified SettingType
		/// </summary>
		/// <param name="settingType">The SettingType being queried</param>
		/// <returns>The default collection of SettingsStorages</returns>
		public static SettingSource GetDefaultSource( SettingType settingType )
		{
			// Any SettingType not listed, including a combination of flags, yields
			// SettingSource.None.
			SettingSource result = SettingSource.None;
			switch ( settingType )
			{
				case SettingType.Background:
					result = SettingSource.Machine;
					break;
				case SettingType.Behaviour:
					result = SettingSource.Application;
					break;
				case SettingType.Preferences:
					result = SettingSource.Machine;
					break;
				case SettingType.GUI:
					result = SettingSource.Template;
					break;
				case SettingType.Domain:
					result = SettingSource.Project;
					break;
				default:
					break;
			}
			return result;
		}

		/// <summary>
		/// Checks the specified SettingSource to make sure only a single value
		/// is specified.
		/// If it is more than one, an ArgumentException is thrown
		/// </summary>
		/// <param name="name">The name of the method</param>
		/// <param name="settingSource">The SettingSource to check</param>
		public static void CheckSingleSettingSource( string name, SettingSource settingSource )
		{
			// Zero is accepted as "no source"; a single flag is accepted; any combination of two
			// or more throws.
			int flags = (int)settingSource;
			if ( flags == 0 )
				return;
			// Shifts right until the lowest set bit is in position 0; this always ends because
			// flags is nonzero here.
			while ( ( flags & 1 ) == 0 )
				flags >>= 1;
			// Clears that lowest bit; anything left means a second bit was set. For 0b0110 the
			// shifts give 0b011, clearing gives 0b010, and the call throws.
			flags &= ~1;
			if ( flags != 0 )
			{
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "{0} - the 'SettingSource' value: '{1}' must not be a combination of several values",
					name, settingSource.ToString() ) );
			}
		}

		/// <summary>
		/// Checks the specified SettingType to make sure only a single value
		/// is specified.
		/// If it is more than one, an ArgumentException is thrown
		/// </summary>
		/// <param name="name">The name of the method</param>
		/// <param name="settingType">The SettingType to check</param>
		public static void CheckSingleSettingType( string name, SettingType settingType )
		{
			int flags = (int)settingType;
			if ( flags == 0 )
				return;
			// Same lowest-bit test as in CheckSingleSettingSource; a negative value still ends the
			// loop because a set bit is always reached.
			while ( ( flags & 1 ) == 0 )
				flags >>= 1;
			flags &= ~1;
			if ( flags != 0 )
			{
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "{0} - the 'SettingType' value: '{1}' must not be a combination of several values",
					name, settingType.ToString() ) );
			}
		}
	}

	/// <summary>
	/// Represents a collection of SettingTypeConvertibles
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	class SettingTypeConvertibleCollection : CollectionBase, ISettingTypeConvertibleCollection
	{
		/// <summary>
		/// Represents an enumerator across a SettingTypeConvertibleCollection
		/// </summary>
		public class SettingTypeConvertibleEnumerator : ISettingTypeConvertibleEnumerator
		{
			#region Implementation
			/// <summary>
			/// The collection being enumerated
			/// </summary>
			private SettingTypeConvertibleCollection collection;

			/// <summary>
			/// Stores the position of the current enumeration
			/// </summary>
			private int position = -1;

			/// <summary>
			/// Creates an enumerator over the specified collection
			/// </summary>
			/// <param name="collection">The collection to enumerate</param>
			internal SettingTypeConvertibleEnumerator( SettingTypeConvertibleCollection collection )
			{
				this.collection = collection;
			}

			/// <summary>
			/// <see cref="System.Collections.IEnumerator.Current"/>
			/// </summary>
			public object Current
			{
				get
				{
					// Reading Current before MoveNext or after the end throws from the list index,
					// since position is then -1 or out of range.
					return this.collection.InnerList[this.position];
				}
			}

			/// <summary>
			/// <see cref="System.Collections.IEnumerator.MoveNext"/>
			/// </summary>
			public bool MoveNext()
			{
				// The enumerator holds no version number, so changing the collection while
				// enumerating is not detected.
				if ( this.position < this.collection.InnerList.Count-1 )
				{
					this.position++;
					return true;
				}
				return false;
			}

			/// <summary>
			/// <see cref="System.Collections.IEnumerator.Reset"/>
			/// </summary>
			public void Reset()
			{
				this.position = -1;
			}

			ISettingTypeConvertible ISettingTypeConvertibleEnumerator.Current
			{
				get
				{
					return (ISettingTypeConvertible) this.collection.InnerList[this.position];
				}
			}

			#endregion Implementation
		}
		#region Constructors

		/// <summary>
		/// ISettingTypeConvertibleCollection constructor
		/// </summary>
		public SettingTypeConvertibleCollection()
		{
		}

		/// <summary>
		/// ISettingTypeConvertibleCollection constructor
		/// </summary>
		public SettingTypeConvertibleCollection(ISettingTypeConvertible[] objs)
		{
			// Unlike Add, this constructor does not reject null elements, and a null array throws
			// NullReferenceException.
			for ( int i=0; i < objs.Length; i++ )
			{
				this.InnerList.Add(objs[i]);
			}
		}

		/// <summary>
		/// ISettingTypeConvertibleCollection constructor
		/// </summary>
		public SettingTypeConvertibleCollection(ArrayList objs)
		{
			foreach ( object obj in objs )
			{
				if ( ! ( obj is ISettingTypeConvertible ) )
					throw new InvalidOperationException( "SettingTypeConvertibleCollection constructor - All objects added to SettingTypeConvertibleCollection must implement ISettingTypeConvertible" );
				this.InnerList.Add( (ISettingTypeConvertible) obj );
			}
		}

		#endregion Constructors
		#region Methods

		/// <summary>
		/// Add an object to the collection
		/// </summary>
		/// <param name="obj">The object to add</param>
		/// <returns>The index of the new element</returns>
		public virtual int Add( ISettingTypeConvertible obj )
		{
			if ( obj == null )
				throw new System.ArgumentNullException("obj", "SettingTypeConvertibleCollection.Add - Object added must not be null");

			return this.InnerList.Add( obj );
		}

		/// <summary>
		/// Removes an object from the collection
		/// </summary>
		/// <param name="obj">The object to remove</param>
		public virtual void Remove( ISettingTypeConvertible obj )
		{
			this.InnerList.Remove( obj );
		}

		/// <summary>
		/// Returns an enumerator over the collection
		/// </summary>
		/// <returns>An enumerator</returns>
		ISettingTypeConvertibleEnumerator ISettingTypeConvertibleCollection.GetEnumerator()
		{
            return new SettingTypeConvertibleCollection.SettingTypeConvertibleEnumerator(this);
		}
		
		#endregion Methods
		#region Properties

		/// <summary>
		/// The indexer
		/// </summary>
		public virtual ISettingTypeConvertible this[int index]
		{
			get
			{
				return (ISettingTypeConvertible) this.InnerList[ index ];
			}
			set
			{
				// Setting through the index does not reject null, unlike Add; a null entry would
				// make the type-pair lookup throw.
				this.InnerList[ index ] = (ISettingTypeConvertible) value;
			}
		}

		/// <summary>
		/// The indexer
		/// </summary>
		public virtual ISettingTypeConvertible this[ Type from, Type to ]
		{
			get
			{
				int l = this.InnerList.Count;
				for ( int i = 0; i < l; i++ )
				{
					ISettingTypeConvertible conv = (ISettingTypeConvertible) this.InnerList[ i ];
					// The first converter matching both types is returned; later duplicates for
					// the same pair are never used.
					if ( conv.From == from && conv.To == to )
						return conv;
				}
				return null;
			}
			set
			{
				// Every entry matching the pair is replaced; when none matches nothing is added,
				// so this setter cannot register a new converter.
				int l = this.InnerList.Count;
				for ( int i = 0; i < l; i++ )
				{
					ISettingTypeConvertible conv = (ISettingTypeConvertible) this.InnerList[ i ];
					if ( conv.From == from && conv.To == to )
						this.InnerList[ i ] = value;
				}
			}
		}

		#endregion Properties
	}
}
