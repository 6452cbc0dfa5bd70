/*
 * Keeps an ordered list of IValueDomainElement objects in CollectionBase's InnerList. Before
 * events can veto an add or remove, and After events report one. Add, Remove and Clear raise these
 * events, and the constructors fill the list through Add, so they reject null elements. The
 * collection is saved and restored in two versioned forms, .NET serialization and XML; both store
 * a Count followed by entries keyed Element0 to ElementN-1. A nested enumerator walks InnerList by
 * index for the IValueDomainElementCollection interface.
 */
using System;
using System.Collections;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Utility
{
    [Serializable, Guid("378ACB23-74CF-424b-AF5D-AF4F27E1256B"), ClassInterface(ClassInterfaceType.None), ProgId("BKPlatform.ValueDomainElementColl")]
    public class ValueDomainElementCollection : CollectionBase, IValueDomainElementCollection
    {
        #region Constructors

        public ValueDomainElementCollection()
        {
            // No initialization 
        }

        /// <summary>
        /// Adds the items in array order through Add, so a null entry throws ArgumentNullException;
        /// a null array throws when its Length is read.
        /// </summary>
        public ValueDomainElementCollection(IValueDomainElement[] pars)
        {
            int count = pars.Length;
            for (int i = 0; i < count; i++)
            {
                Add(pars[i]);
            }
        }

        /// <summary>
        /// Every item must implement IValueDomainElement; any other item, including null, throws
        /// InvalidOperationException.
        /// </summary>
        public ValueDomainElementCollection(ArrayList elements)
        {
            foreach (object element in elements)
            {
                IValueDomainElement ve = element as IValueDomainElement;
                if (ve == null)
                {
                    throw new InvalidOperationException("All objects added to ValueDomainElementCollection must implement IValueDomainElement");
                }
                Add(ve);
            }
        }

        /// <summary>
        /// Shallow copy: the new collection holds the same element references, and no event
        /// handlers are carried over.
        /// </summary>
        public ValueDomainElementCollection(ValueDomainElementCollection col)
        {
            foreach (IValueDomainElement e in col)
            {
                Add(e);
            }
        }

        /// <summary>
        /// Only the exact version "1" is accepted. Count is read first, then each element from its
        /// indexed key; for Count 3 the keys are Element0, Element1 and Element2, added in that
        /// order.
        /// </summary>
        public ValueDomainElementCollection(SerializationInfo info, StreamingContext context)
        {
            string version = info.GetString("Version");
            if (version == "1")
            {
                int count = info.GetInt32("Count");
                for (int i = 0; i < count; i++)
                {
                    Add((IValueDomainElement)info.GetValue("Element" + i.ToString(), typeof(IValueDomainElement)));
                }
            }
            else
            {
                throw new SerializationException(String.Format("Cannot .NET de-serialize 'ValueDomainElementCollection' object - expected version: {0}, serialized data has version: {1}", ValueDomainElementCollection.version, info.GetString("Version")));
            }
        }

        /// <summary>
        /// Same layout as the .NET form, read from XML; each element is read with
        /// ReadElementWithType, the counterpart of the WriteElementWithType call in BKXmlSerialize.
        /// </summary>
        public ValueDomainElementCollection(BKXmlTextReader xmlReader)
        {
            string version = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            if (version == "1")
            {
                int count = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");
                for (int i = 0; i < count; i++)
                {
                    Add((IValueDomainElement)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Element" + i.ToString()));
                }
            }
            else
            {
                throw new SerializationException(string.Format("Cannot IBKXmlSerializable de-serialize 'ValueDomainElementCollection' object - expected version: {0}, serialized data has version: {1}", ValueDomainElementCollection.version, version));
            }
        }

        #endregion

        #region Clone, GetObjectData, BKXmlSerialize

        /// <summary>
        /// Built with the copy constructor, so the clone shares its elements with this collection.
        /// </summary>
        public virtual object Clone()
        {
            return new ValueDomainElementCollection(this);
        }

        /// <summary>
        /// Reads straight from InnerList, so no events fire, and writes the same Element keys the
        /// serialization constructor expects.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            int count = InnerList.Count;
            info.AddValue("Count", count);
            for (int i = 0; i < count; i++)
            {
                info.AddValue("Element" + i.ToString(), InnerList[i]);
            }
        }

        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            int count = InnerList.Count;
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", count);
            for (int i = 0; i < count; i++)
            {
                BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Element" + i.ToString(), InnerList[i]);
            }
        }

        #endregion

        #region Equals, GetHashCode

        /// <summary>
        /// Equal when both have the same runtime type and hold equal elements at the same
        /// positions, compared with object.Equals. Example: [a, b] and [b, a] are unequal unless a
        /// equals b.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            ValueDomainElementCollection coll = (ValueDomainElementCollection)obj;
            int count = InnerList.Count;
            if (count != coll.InnerList.Count)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (!object.Equals(InnerList[i], coll.InnerList[i]))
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

        #endregion

        #region Events + Event helpers

        public virtual event ValueDomainElementCollectionBeforeEventHandler BeforeAdd;
        public virtual event ValueDomainElementCollectionEventHandler AfterAdd;
        public virtual event ValueDomainElementCollectionBeforeEventHandler BeforeRemove;
        public virtual event ValueDomainElementCollectionEventHandler AfterRemove;

        protected virtual void OnAfterAdd(IValueDomainElement valueDomainElement)
        {
            if (AfterAdd != null)
            {
                AfterAdd(this, new ValueDomainElementCollectionEventArgs(valueDomainElement));
            }
        }

        /// <summary>
        /// Returns true to veto the add. A single args object, starting with Fail false, goes to
        /// every handler, so when several are subscribed the final value of Fail decides. With no
        /// handlers, nothing is vetoed.
        /// </summary>
        protected virtual bool OnBeforeAdd(IValueDomainElement valueDomainElement)
        {
            if (BeforeAdd != null)
            {
                ValueDomainElementCollectionBeforeEventArgs args = new ValueDomainElementCollectionBeforeEventArgs(valueDomainElement, false);
                BeforeAdd(this, args);
                return args.Fail;
            }
            return false;
        }

        protected virtual void OnAfterRemove(IValueDomainElement valueDomainElement)
        {
            if (AfterRemove != null)
            {
                AfterRemove(this, new ValueDomainElementCollectionEventArgs(valueDomainElement));
            }
        }

        protected virtual bool OnBeforeRemove(IValueDomainElement valueDomainElement)
        {
            if (BeforeRemove != null)
            {
                ValueDomainElementCollectionBeforeEventArgs args = new ValueDomainElementCollectionBeforeEventArgs(valueDomainElement, false);
                BeforeRemove(this, args);
                return args.Fail;
            }
            return false;
        }

        #endregion

        #region Public virtual and abstract methods

        /// <summary>
        /// Compares with ==, which on the interface type tests reference identity, so an equal but
        /// distinct element is not found.
        /// </summary>
        public virtual bool Exist(IValueDomainElement element)
        {
            int count = InnerList.Count;
            for (int i = 0; i < count; i++)
            {
                if (element == this.InnerList[i])
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns the new index, or -1 when a BeforeAdd handler vetoed the add; AfterAdd fires
        /// only after the element is in the list. Duplicates are not checked.
        /// </summary>
        public virtual int Add(IValueDomainElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "Value domain element added must not be null");
            }

            if (OnBeforeAdd(element))
            {
                return -1;
            }
            int index = InnerList.Add(element);
            OnAfterAdd(element);
            return index;
        }

        /// <summary>
        /// A BeforeRemove veto leaves the list untouched and skips AfterRemove. ArrayList.Remove
        /// drops the first item that Equals the element.
        /// </summary>
        public virtual void Remove(IValueDomainElement element)
        {
            if (OnBeforeRemove(element))
            {
                return;
            }
            InnerList.Remove(element);
            OnAfterRemove(element);
        }

        /// <summary>
        /// Hides CollectionBase.Clear, so it runs only when called through this class's type. Every
        /// BeforeRemove check runs before anything is removed, and one veto stops the whole clear.
        /// Example: with three elements and a veto on the second, all three remain.
        /// </summary>
        public new void Clear()
        {
            // Invoke events before removing elements
            int count = InnerList.Count;
            for (int i = 0; i < count; i++)
            {
                IValueDomainElement ve = (IValueDomainElement)InnerList[i];
                if (OnBeforeRemove(ve))
                {
                    return;
                }
            }

            // Removes from the front one element at a time, so AfterRemove fires for each element
            // in list order.
            while (InnerList.Count > 0)
            {
                IValueDomainElement element = (IValueDomainElement)InnerList[0];
                InnerList.Remove(element);
                OnAfterRemove(element);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Index-based enumerator that reads the owning collection's live InnerList, so changes
        /// made during enumeration shift what it returns.
        /// </summary>
        [Guid("123E3E69-9AB4-4843-9DB5-DCDEAD1731F4"), ClassInterface(ClassInterfaceType.None)]
        public class ValueDomainElementEnumerator : IValueDomainElementEnumerator
        {
            /// <summary>
            /// -1 means before the first element; Current is valid only after MoveNext has returned
            /// true.
            /// </summary>
            private int m_Position = -1;
            private ValueDomainElementCollection m_Collection;

            internal ValueDomainElementEnumerator(ValueDomainElementCollection Collection)
            {
                m_Collection = Collection;
            }
            public object Current
            {
                get
                {
                    return m_Collection.InnerList[m_Position];
                }
            }

            public bool MoveNext()
            {
                // Advances while a next index exists. For a list of 2, the position goes from -1
                // to 0 to 1, and the third call returns false with the position left at 1.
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

            IValueDomainElement IValueDomainElementEnumerator.Current
            {
                get { return (IValueDomainElement)m_Collection.InnerList[m_Position]; }
            }
        }

        #endregion

        #region IValueDomainElementCollection Members

        IValueDomainElementEnumerator IValueDomainElementCollection.GetEnumerator()
        {
            return new ValueDomainElementCollection.ValueDomainElementEnumerator(this);
        }

        /// <summary>
        /// The setter writes straight into InnerList, so it raises no Before/After events and does
        /// not reject null.
        /// </summary>
        public virtual IValueDomainElement this[int index]
        {
            get
            {
                return (IValueDomainElement)InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }

        #endregion
        
        #region Constants
        /// <summary>
        /// Written by both serializers; both readers accept only this exact string.
        /// </summary>
        protected const string version = "1";
        #endregion
    }
}
