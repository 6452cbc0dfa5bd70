/*
 * Defines a serializable, COM-visible ordered collection of value formats, and a standard value
 * format that formats values with the current thread's culture. Both types save themselves through
 * binary serialization (GetObjectData plus a SerializationInfo constructor) and through XML
 * (BKXmlSerialize plus a BKXmlTextReader constructor). Each writer emits Version first, and each
 * reader expects the same field order. The collection keeps IValueFormat objects in its inner
 * list; its COM-facing explicit members cast their arguments and forward to the typed members.
 * ValueFormatStandard holds a name, a parent and a collection of named formats, and keeps its
 * value domain in step with the parent.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;

namespace PRIROLOR.Platform.Utility
{
    [Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("CA6BED99-C827-4d72-B398-A7B97F611BF0")]
    [ProgId("BKPlatform.ValueFormatCollection")]
    public class ValueFormatCollection : CollectionBase, IValueFormatCollection, PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM, ICloneable, ISerializable, IBKXmlSerializable
    {
        /// <summary>
        /// Written as the Version field by both serializers; the readers accept any parsed version
        /// of 1 or higher.
        /// </summary>
        protected const string version = "1";
        public ValueFormatCollection()
        {

        }

        /// <summary>
        /// Every element must implement IValueFormat. A null or non-conforming element throws
        /// InvalidOperationException, and any elements before it have already been added.
        /// </summary>
        public ValueFormatCollection(ICollection valueFormats)
        {
            foreach(object o in valueFormats)
            {
                IValueFormat valueFormat;
                valueFormat = o as IValueFormat;
                if (valueFormat == null)
                {
                    throw new System.InvalidOperationException("All objects added to ValueFormatCollection must implement IValueFormat");
                }
                Add(valueFormat);
            }
        }

        /// <summary>
        /// Copies references, not the formats themselves, so a clone made this way shares its
        /// format objects with the source.
        /// </summary>
        public ValueFormatCollection(ValueFormatCollection col)
        {
            foreach(IValueFormat f in col)
            {
                Add(f);
            }
        }

        public virtual object Clone()
        {
            return new ValueFormatCollection(this);
        }

        /// <summary>
        /// Reads Version, then Count, then Format0 through Format(Count-1), the names GetObjectData
        /// writes. An unparsable version makes int.Parse throw; a version below 1 leaves the
        /// collection empty.
        /// </summary>
        public ValueFormatCollection(SerializationInfo info, StreamingContext context)
        {
            string versionRec;
            versionRec = info.GetString("Version");
            int version;
            version = int.Parse(versionRec);
            if (version >= 1)
            {
                int count;
                count = info.GetInt32("Count");
                for(int i = 0; i < count; i++)
                {
                    Add((IValueFormat)info.GetValue("Format" + i.ToString(), typeof(IValueFormat)));
                }
            }
        }

        /// <summary>
        /// Each element is stored under a key built from its index, so element order survives a
        /// round trip.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            int count;
            count = InnerList.Count;
            info.AddValue("Count", count);
            for(int i = 0; i < count; i++)
            {
                info.AddValue("Format" + i.ToString(), InnerList[i]);
            }
        }

        /// <summary>
        /// Serializes current IBKXmlSerializable object into the xmlTextWriter object
        /// </summary>
        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // Writes fields in the order the XML constructor reads them: Version, Count, then each
            // Format with its type so that the element can be recreated.
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

            int count;
            count = InnerList.Count;
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", count);
            for (int i = 0; i < count; i++)
            {
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Format" + i.ToString(), InnerList[i]);
            }
        }

        public ValueFormatCollection(BKXmlTextReader xmlReader)
        {
            string versionRec;
            versionRec = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            int version;
            version = int.Parse(versionRec);
            if (version >= 1)
            {
                int count;
                count = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");
                for (int i = 0; i < count; i++)
                {
                    Add((IValueFormat)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Format" + i.ToString()));
                }
            }
        }

        /// <summary>
        /// Two collections are equal only if they have the exact same runtime type and equal
        /// elements in the same order; the same formats in a different order do not compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            ValueFormatCollection col;
            col = (ValueFormatCollection)obj;
            int count;
            count = InnerList.Count;
            if (count != col.InnerList.Count)
            {
                return false;
            }
            for(int i = 0 ; i < count ; i++)
            {
                if (!object.Equals(InnerList[i], col.InnerList[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Exist compares by reference, not by Equals, so a separate but equal format object is
        /// reported as absent. Remove, by contrast, goes through ArrayList.Remove and therefore
        /// matches by Equals.
        /// </summary>
        public virtual bool Exist(IValueFormat valueFormat)
        {
            int count;
            count = InnerList.Count;
            for(int i = 0 ; i < count ; i++)
            {
                if (object.ReferenceEquals(valueFormat, InnerList[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index at which the format was stored; duplicates are allowed. Writing to
        /// InnerList directly skips CollectionBase's OnInsert and OnValidate hooks.
        /// </summary>
        public virtual int Add(IValueFormat valueFormat)
        {
            if (valueFormat == null)
            {
                throw new System.ArgumentNullException("valueFormat", "Value format added must not be null");
            }
            return InnerList.Add(valueFormat);
        }

        /// <summary>
        /// Removes the first element equal to the argument; if no element matches, nothing happens.
        /// </summary>
        public virtual void Remove(IValueFormat valueFormat)
        {
            InnerList.Remove(valueFormat);
        }

        IValueFormatEnumerator IValueFormatCollection.GetEnumerator()
        {
            return new ValueFormatEnumerator(this);
        }

        [ComVisible(false)]
        public class ValueFormatEnumerator : IValueFormatEnumerator
        {
            /// <summary>
            /// Starts before the first element, so MoveNext must be called before Current is read.
            /// Current then indexes the live inner list.
            /// </summary>
            private int m_Position = -1;
            public object Current
            {
                get
                {
                    return m_Collection.InnerList[m_Position];
                }
            }
            IValueFormat IValueFormatEnumerator.Current
            {
                get
                {
                    return (IValueFormat)m_Collection.InnerList[m_Position];
                }
            }

            private ValueFormatCollection m_Collection;

            internal ValueFormatEnumerator(ValueFormatCollection Collection)
            {
                m_Collection = Collection;
            }

            public bool MoveNext()
            {
                // Advances only while another element exists. With 2 elements it moves to
                // positions 0 and 1, then returns false and leaves the position at 1.
                if (m_Position < m_Collection.InnerList.Count - 1)
                {
                    m_Position++;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public void Reset()
            {
                m_Position = -1;
            }
        }

        /// <summary>
        /// The setter stores the value directly in the inner list and does not go through Add's
        /// null check.
        /// </summary>
        public virtual IValueFormat this[int index]
        {
            get
            {
                return (IValueFormat)InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }

        #region PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM Members

        /// <summary>
        /// These COM members cast the COM interface to IValueFormat and forward to the typed
        /// members; an object that is not an IValueFormat makes the cast throw
        /// InvalidCastException.
        /// </summary>
        bool PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM.Exist(PRIROLOR.Platform.Utility.COM.IValueFormatCOM namedFormat)
        {
            return Exist((IValueFormat)namedFormat);
        }

        int PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM.Add(PRIROLOR.Platform.Utility.COM.IValueFormatCOM namedFormat)
        {
            return Add((IValueFormat)namedFormat);
        }

        void PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM.Remove(PRIROLOR.Platform.Utility.COM.IValueFormatCOM namedFormat)
        {
            Remove((IValueFormat)namedFormat);
        }

        System.Collections.IEnumerator PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM.GetEnumerator()
        {
            // COM enumeration uses CollectionBase's enumerator over the inner list rather than
            // ValueFormatEnumerator.
            return base.GetEnumerator();
        }

        PRIROLOR.Platform.Utility.COM.IValueFormatCOM PRIROLOR.Platform.Utility.COM.IValueFormatCollectionCOM.this[int index]
        {
            get
            {
                return (PRIROLOR.Platform.Utility.COM.IValueFormatCOM)this[index];
            }
            set
            {
                this[index] = (IValueFormat)value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Base value format: formats IFormattable values with the current culture, accepts every
    /// format string, parses no input, and throws NotSupportedException from Clone.
    /// </summary>
    [Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("936DA1C2-59EB-4755-8BAF-3DD6526BCA50")]
    [ProgId("BKPlatform.ValueFormatStandard")]
    public class ValueFormatStandard : IValueFormat, PRIROLOR.Platform.Utility.COM.IValueFormatCOM, ICloneable, ISerializable, PRIROLOR.Platform.Utility.IBKXmlSerializable
    {
        protected const string version = "1";
        /// <summary>
        /// Name of value format
        /// </summary>
        [CLSCompliant(false)]
        protected string name;
        /// <summary>
        /// The parent of value format, typically a value domain.
        /// </summary>
        [CLSCompliant(false)]
        protected object parent;
        /// <summary>
        /// The value domain for value formats. In general the same as 'parent'
        /// </summary>
        protected IValueDomain valueDomain;
        /// <summary>
        /// The named formats is the list of formats which is "local" to the
        /// value format
        /// </summary>
        [CLSCompliant(false)]
        protected INamedFormatCollection namedFormats;

        /// <summary>
        /// Leaves name, parent and namedFormats null, bypassing the Name and Parent setter checks.
        /// </summary>
        public ValueFormatStandard()
        {
            name = null;
            parent = null;
            namedFormats = null;
        }

        /// <summary>
        /// Goes through the setters, so a null or empty name, or a null parent, throws
        /// ArgumentException; the Parent setter also derives valueDomain.
        /// </summary>
        public ValueFormatStandard(object parent, string name)
        {
            Name = name;
            Parent = parent;
            namedFormats = new NamedFormatCollection();
        }

        /// <summary>
        /// Shares name and parent with the source but clones its named-format collection, so named
        /// formats added to the copy do not affect the source.
        /// </summary>
        protected ValueFormatStandard(ValueFormatStandard valueFormat)
        {
            Name = valueFormat.Name;
            Parent = valueFormat.Parent;

            namedFormats = (INamedFormatCollection)(((ICloneable)valueFormat.NamedFormats).Clone());
        }

        public virtual object Clone()
        {
            throw new System.NotSupportedException("Clone not implemented for class: " + this.GetType().FullName);
        }

        /// <summary>
        /// Assigns the fields directly, so no setter check runs. valueDomain is recomputed from the
        /// restored parent and is null when the parent was saved as null.
        /// </summary>
        public ValueFormatStandard(SerializationInfo info, StreamingContext context)
        {
            string versionRec;
            versionRec = info.GetString("Version");
            int version;
            version = int.Parse(versionRec);
            if (version >= 1)
            {
                name = info.GetString("Name");
                parent = info.GetValue("Parent", ParameterUtil.typeObject);
                valueDomain = parent as IValueDomain;
                namedFormats = (INamedFormatCollection)info.GetValue("NamedFormats", typeof(INamedFormatCollection));
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Name", name);
            info.AddValue("NamedFormats", namedFormats);
            // A parent that is not ISerializable is saved as null, so after a round trip Parent
            // and valueDomain can be null.
            if (parent is ISerializable)
            {
                info.AddValue("Parent", parent);
            }
            else
            {
                info.AddValue("Parent", null);
            }
        }

        /// <summary>
        /// Serializes current IBKXmlSerializable object into the xmlTextWriter object
        /// </summary>
        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Name", name);
            // An empty named-format collection is written as null; the XML constructor turns null
            // back into a new empty collection.
            BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "NamedFormats", ((namedFormats.Count == 0) ? null : namedFormats));
        }

        /// <summary>
        /// Parent is not part of the XML form, so an object read here has no parent and no value
        /// domain until Parent is set.
        /// </summary>
        public ValueFormatStandard(BKXmlTextReader xmlReader)
        {
            string versionRec;
            versionRec = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            int version;
            version = int.Parse(versionRec);
            if (version >= 1)
            {
                name = BKXmlSerializationUtil.ReadElementString(xmlReader, "Name");
                namedFormats = (INamedFormatCollection)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "NamedFormats");
                if (namedFormats == null)
                {
                    namedFormats = new NamedFormatCollection();
                }
            }
        }

        /// <summary>
        /// Compares only exact runtime type, name and named formats. Parent is ignored, so formats
        /// attached to different domains can still be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            ValueFormatStandard vdomain;
            vdomain = (ValueFormatStandard)obj;
            if (name != vdomain.name)
            {
                return false;
            }
            if (!object.Equals(namedFormats, vdomain.NamedFormats))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Name of value formats
        /// </summary>
        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The blank check tests only Length, so a name made of spaces is accepted.
                if (value == null || value.Length == 0)
                {
                    throw new System.ArgumentException("ValueFormatStandard.Name cannot be 'null' or blank");
                }
                name = value;
            }
        }

        public virtual INamedFormatCollection NamedFormats
        {
            get
            {
                return namedFormats;
            }
        }

        /// <summary>
        /// The value domain which this value format applies to.
        /// </summary>
        public virtual object Parent
        {
            get
            {
                return parent;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentException("ValueFormatStandard.Parent cannot be 'null'");
                }
                parent = value;
                // valueDomain tracks the parent and becomes null when the new parent is not an
                // IValueDomain.
                valueDomain = parent as IValueDomain;
            }
        }

        /// <summary>
        /// IFormattable values use fmt with the current culture; for example, Format(3.5, "F2")
        /// gives "3.50" when the culture's decimal separator is a period. Other values ignore fmt
        /// and use the G specifier, and a null value gives the text "null".
        /// </summary>
        public virtual string Format(object value, string fmt)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is IFormattable)
            {
                return ((IFormattable)value).ToString(fmt, DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            return string.Format(DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture, "{0:G}", value);
        }

        /// <summary>
        /// Parses nothing: both outputs echo the input text unchanged, and the returned value is
        /// null.
        /// </summary>
        public virtual object FormatInput(string text, string fmt, ParameterAdjust adjust, out string formattedText, out string formattedValue)
        {
            formattedText = text;
            formattedValue = text;
            return null;
        }

        /// <summary>
        /// Reports every format string, including null, as supported.
        /// </summary>
        public virtual bool SupportsFormatString(string fmt)
        {
            return true;
        }

        #region IValueFormat Members

        /// <summary>
        /// The COM view returns the same named-format collection cast to its COM interface; a
        /// collection that does not implement that interface makes the cast throw.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743809)]
        PRIROLOR.Platform.Utility.COM.INamedFormatCollectionCOM PRIROLOR.Platform.Utility.COM.IValueFormatCOM.NamedFormats
        {
            get
            {
                return (PRIROLOR.Platform.Utility.COM.INamedFormatCollectionCOM)this.NamedFormats;
            }
        }

        #endregion
    }
}
