using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A strong typed collection of <see cref="INamedFormat"/> classes.
	/// Except for implementation of interface <see cref="ICollection"/> this class is only defined to strong type
	/// collection. All functionality is defined in <see cref="CollectionBase"/>.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	[Guid("4FB49CFE-9613-4d7c-A4AA-3EC0198C6C88")]
	[ProgId("BKPlatform.NamedFormatCollection")]
	[ClassInterface(ClassInterfaceType.None)]
	public class NamedFormatCollection : CollectionBase, INamedFormatCollection, Utility.COM.INamedFormatCollectionCOM, ICloneable, ISerializable, IBKXmlSerializable
	{
		#region Construction

		/// <summary>
		/// Create an empty collection
		/// </summary>
		public NamedFormatCollection() {}

		/// <summary>
		/// Create a collection from a collection of <see cref="INamedFormat"/>.
		/// </summary>
		/// <param name="namedFormats">Collection of <see cref="INamedFormat"/>. E.g. another 'NamedFormatCollection'</param>
		/// <exception cref="InvalidOperationException">An object in collection 'namedFormats' is not an <see cref="INamedFormat"/></exception>
		public NamedFormatCollection( ICollection namedFormats )
		{
			// A null source leaves the collection empty instead of throwing.
			if ( namedFormats == null ) return;
			foreach( object par in namedFormats )
			{
				INamedFormat namedFormat = par as INamedFormat;
				// The whole source is checked item by item, so items added before a bad one stay
				// in this collection when the exception is thrown.
				if ( namedFormat == null ) throw new InvalidOperationException("All objects added to NamedFormatCollection must derived from 'INamedFormat'");
				Add( namedFormat );
			}
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="col">The object to copy</param>
		public NamedFormatCollection( NamedFormatCollection col )
		{
			// Items are added by reference, so the copy shares its INamedFormat objects with the
			// source. A null argument throws on enumeration.
			foreach( INamedFormat parameter in col )
			{
				Add( parameter );
			}
		}
        #endregion
		#region Serialization and Xml Support

        #region ISerializable Members

        /// <summary>
        /// Written by both the binary and the XML serializer. The readers accept any version of 1
        /// or higher, so raising it keeps older data readable only while the "Count"/"NamedFormatN"
        /// layout stays the same.
        /// </summary>
        protected const string version = "1";

        /// <summary>
        /// Returns a new <see cref="NamedFormatCollection"/> object with the same values as this one.
        /// </summary>
        /// <returns>Returns a new <see cref="NamedFormatCollection"/> object with the same values as this one.</returns>
        /// <remarks>
        /// <para>
        /// <b>Note:</b> Be aware that Clone does not copy events handlers,
        /// so if you need to clone an object including event handlers, please use BinaryFormatter like this:
        /// object clonedObject = BinarySerializer.BinaryDeserialize(BinarySerializer.BinarySerialize(myObject));
        /// </para>
        /// </remarks>
        /// <seealso cref="ICloneable"/>
        /// <seealso cref="PRIROLOR.Platform.Utility.BinarySerializer.BinarySerialize"/>
        /// <seealso cref="PRIROLOR.Platform.Utility.BinarySerializer.BinaryDeserialize"/>
        public virtual object Clone()
        {
            // Only the list is new. The formats inside are the same objects as in this collection.
            return new NamedFormatCollection(this);
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see StreamingContext) for this serialization.</param>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);

            // Items are stored under keys built from their index. With three items the keys are
            // "NamedFormat0", "NamedFormat1" and "NamedFormat2", and the reader rebuilds the same
            // names from "Count".
            int count = InnerList.Count;
            info.AddValue("Count", count);
            for (int loop = 0; loop < count; loop++)
            {
                info.AddValue("NamedFormat" + loop.ToString(), InnerList[loop]);
            }
        }

        /// <summary>
        /// Constructor for SerializationInfo
        /// </summary>
        /// <param name="info">The SerializationInfo</param>
        /// <param name="context">The StreamingContext</param>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        public NamedFormatCollection( SerializationInfo info, StreamingContext context )
        {
            string version = info.GetString("Version");
            // Int32.Parse throws on a non-numeric version. A version below 1 yields an empty
            // collection without any error.
            int ver = Int32.Parse(version);
            if ( ver >= 1 )
            {
                int count = info.GetInt32("Count");
                for (int loop = 0; loop < count; loop++)
                {
                    // Each item goes through Add, so a null entry in the stream throws
                    // ArgumentNullException.
                    Add( (INamedFormat) info.GetValue("NamedFormat" + loop.ToString(), typeof(INamedFormat)) );
                }
            }
        }        

        #endregion

        #region IBKXmlSerializable Members

        /// <summary>
        /// Serializes the specified XmlTextWriter.
        /// </summary>
        /// <param name="xmlTextWriter">The XmlTextWriter.</param>
        public virtual void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

            int count = InnerList.Count;
            // Count has to be written before the items, because the reader uses it to know how
            // many "NamedFormatN" elements follow.
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", count);
            for (int loop = 0; loop < count; loop++)
            {
                // The runtime type is written with each element, so the reader can rebuild the
                // concrete class behind the INamedFormat.
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "NamedFormat" + loop.ToString(), InnerList[loop]);
            }
        }

        /// <summary>
        /// Deserializes [into the specified XmlTextReader].
        /// </summary>
        /// <param name="xmlReader">The XmlReader.</param>
        public NamedFormatCollection(BKXmlTextReader xmlReader)
        {
            // Elements are read in the order BKXmlSerialize writes them: Version, then Count, then
            // the items.
            string version = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            int ver = Int32.Parse(version);
            if ( ver >= 1 )
            {

                int count = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");
                for (int loop = 0; loop < count; loop++)
                {
                    Add( (INamedFormat)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "NamedFormat" + loop.ToString()) );
                }
            }
        }


        #endregion

        #endregion
		#region Equals and GetHashCode

		/// <summary>
		/// Two collections are equal if they both hold the same number of parameters and
		/// all parameters are equal
		/// </summary>
		/// <param name="obj">The object to compare with</param>
		/// <returns>Returns whether the objects are equal</returns>
		public override bool Equals( object obj )
		{
			if ( obj == null ) return false;
			// Matching is by exact type, so a derived collection never equals a base one even when
			// the items are the same.
			if ( obj.GetType() != this.GetType() ) return false;
			NamedFormatCollection col = (NamedFormatCollection) obj;
			int count = InnerList.Count;
			if ( count != col.InnerList.Count ) return false;
			for ( int loop = 0; loop < count; ++loop )
			{
				// Order matters. The same formats in a different order are not equal.
				if ( ! Object.Equals(InnerList[loop], col.InnerList[loop]) ) return false;
			}
			return true;
		}

		/// <summary>
		/// GetHashCode calls GetHashCode on the base class
		/// </summary>
		/// <returns>The hash code</returns>
		/// <seealso cref="object.GetHashCode"/>
		public override int GetHashCode()
		{
			// The hash comes from the base object. Two collections that Equals calls equal can
			// still give different hashes, so neither should be used as a dictionary key by value.
			return base.GetHashCode ();
		}
		#endregion

		#region Implementation of INamedFormatCollection - the strongly-typed-to-interface part

		/// <summary>
		/// Returns if a <see cref="INamedFormat"/> is in the collection
		/// </summary>
		/// <param name="par">The <see cref="INamedFormat"/> to check</param>
		/// <returns>True if the item is in the collection, otherwise false</returns>
		public virtual bool Exist( INamedFormat par )
		{
			int count = InnerList.Count;
			for(int i = 0; i < count; ++i)
			{
				// This compares references, not Equals. An equal but separate instance is not
				// found.
				if ( par == (INamedFormat) InnerList[i] ) return true;
			}
			return false;
		}

		/// <summary>
		/// Add a <see cref="INamedFormat"/> to the collection
		/// </summary>
		/// <param name="par">The <see cref="INamedFormat"/> to add</param>
		/// <returns>The index of the item in the collection</returns>
		/// <exception cref="ArgumentNullException">The <see cref="INamedFormat"/> to add is null</exception>
		public virtual int Add( INamedFormat par )
		{
			if ( par == null ) throw new ArgumentNullException("par", "Named format added must not be null");
			// Duplicates are allowed, and the same instance can be added more than once.
			return InnerList.Add( par );
		}

        public virtual void Remove(INamedFormat par)
        {
            // Only the first matching occurrence is removed. Nothing happens if the item is
            // absent.
            InnerList.Remove(par);
        }

        INamedFormatEnumerator INamedFormatCollection.GetEnumerator()
        {
            return new NamedFormatEnumerator(this);
        }

        #endregion
		#region Implementation of INamedFormatCollection - indexers and strong CLR-typed `CollectionBase'-methods and -properties

		/// <summary>
		/// Get/set at specific index.
		/// </summary>
		public virtual INamedFormat this[int index]
		{
			get
			{
				return (INamedFormat) InnerList[index];
			}
			set
			{
				// The setter writes straight to InnerList, skipping the null check in Add. A null
				// can be stored here, and the name indexer then throws when it reaches that slot.
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// Get/set at specific <see cref="INamedFormat.Name"/>.
		/// </summary>
		/// <returns>
		/// <para>
		/// If no element with the name specified exists, null is returned.
		/// </para>
		/// </returns>
		public virtual INamedFormat this[string name]
		{
			get
			{
				int count = InnerList.Count;
				for(int i = 0; i < count; ++i)
				{
					INamedFormat par = (INamedFormat) InnerList[i];
					// Names are compared with ordinal, case-sensitive string equality, and the
					// first match wins when names repeat.
					if (name == par.Name) return par;
				}
				return null;
			}
			set
			{
				// If no item has this name the value is dropped silently; nothing is appended.
				int count = InnerList.Count;
				for(int i = 0; i < count; ++i)
				{
					INamedFormat par = (INamedFormat) InnerList[i];
					if (name == par.Name)
					{
						InnerList[i] = value;
						return;
					}
				}
			}
		}

        #endregion


		#region Implementation of COM interface (changed methods with INamedFormatCOM in interface)

        bool Utility.COM.INamedFormatCollectionCOM.Exist(Utility.COM.INamedFormatCOM namedFormat)
        {
            // The cast throws InvalidCastException if the COM object does not also implement
            // INamedFormat.
            return Exist((INamedFormat)namedFormat);
        }

        int Utility.COM.INamedFormatCollectionCOM.Add(Utility.COM.INamedFormatCOM namedFormat)
        {
            return Add((INamedFormat)namedFormat);
        }

        void Utility.COM.INamedFormatCollectionCOM.Remove(Utility.COM.INamedFormatCOM namedFormat)
        {
            Remove((INamedFormat)namedFormat);
        }

        IEnumerator Utility.COM.INamedFormatCollectionCOM.GetEnumerator()
        {
            // This returns the untyped CollectionBase enumerator, not NamedFormatEnumerator.
            return base.GetEnumerator();
        }

        Utility.COM.INamedFormatCOM Utility.COM.INamedFormatCollectionCOM.this[int index]
        {
            get
            {
                // The item must also implement INamedFormatCOM, or the cast throws.
                return (Utility.COM.INamedFormatCOM)this[index];
            }
            set
            {
                this[index] = (INamedFormat)value;
            }
        }

        Utility.COM.INamedFormatCOM Utility.COM.INamedFormatCollectionCOM.this[string name]
        {
            get
            {
                return (Utility.COM.INamedFormatCOM)this[name];
            }
            set
            {
                this[name] = (INamedFormat)value;
            }
        }

		#endregion

		#region INamedFormatEnumerator - strong CLR-typed Enumerator implementation
        /// <summary>
        /// An enumerator for the NamedFormatCollection.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [Guid("AB3C6C63-C22C-4d3c-B2CC-2DD5B3646F6F")]
        public class NamedFormatEnumerator : INamedFormatEnumerator, IEnumerator
        {
            /// <summary>
            /// The enumerator starts before the first item, so Current is only valid after MoveNext
            /// has returned true.
            /// </summary>
            private int m_Position = -1;
            private NamedFormatCollection m_Collection;
            internal NamedFormatEnumerator( NamedFormatCollection Collection)
            {
                m_Collection = Collection;
            }
            public object Current
            {
                get
                {
                    // No version check is made. Changing the collection while enumerating can skip
                    // items or move past the end.
                    return m_Collection.InnerList[m_Position];
                }
            }
            INamedFormat INamedFormatEnumerator.Current
            {
                get
                {
                    return (INamedFormat)m_Collection.InnerList[m_Position];
                }
            }

            public bool MoveNext()
            {
                // Count is read live on every call. With two items, positions 0 and 1 return true
                // and the third call returns false.
                if(m_Position < m_Collection.InnerList.Count - 1)
                {
                    m_Position++;
                    return true;
                }
                return false;
            }
            public void Reset()
            {
                m_Position = -1;
            }
        }
		#endregion
	}
}
