/*
 * Holds IPersistentDataTransducer objects in the list inherited from CollectionBase, letting code
 * inside the assembly add, remove and sort them while public callers read them by position or by
 * Id. A nested enumerator walks the same inner list by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

//
// Container for IPersistentDataTransducer objects, which store persistent run-time configuration data.
//

namespace PRIROLOR.BasicEnv.Application
{
    public class PersistentDataTransducerCollection : CollectionBase, PRIROLOR.BasicEnv.Application.IPersistentDataTransducerCollection
    {
        // Inner enumerator (for the foreach construct):
        public class PersistentDataTransducerEnumerator : IEnumerator
        {
            internal PersistentDataTransducerEnumerator(PersistentDataTransducerCollection Collection)
            {
                m_Collection = Collection;
            }

            private PersistentDataTransducerCollection m_Collection;
            private int m_Position = -1;

            /// <summary>
            /// Before the first MoveNext the position is -1, so reading Current then throws from
            /// the list.
            /// </summary>
            public object Current { get { return m_Collection.InnerList[m_Position]; } }
            public bool MoveNext()
            {
                // Advances only while a later index exists: with 3 items the position goes 0, 1,
                // 2, and the fourth call returns false and stays at 2.
                if (m_Position < m_Collection.InnerList.Count - 1)
                {
                    m_Position++;
                    return (true);
                }
                return (false);
            }
            public void Reset()
            {
                m_Position = -1;
            }
        }

        internal virtual Int32 Add(IPersistentDataTransducer obj)
        {
            // Rejecting null lets the Id lookup read Id on every element.
            if (obj == null)
                throw new ArgumentNullException("obj", "Object added must not be null");

            return (InnerList.Add(obj));
        }
        internal virtual void Remove(IPersistentDataTransducer obj)
        {
            InnerList.Remove(obj);
        }
        internal virtual void Sort()
        {
            // Uses the default comparer, so every element must implement IComparable.
            InnerList.Sort();
        }

        public virtual IPersistentDataTransducer this[int index]
        {
            get { return (IPersistentDataTransducer)InnerList[index]; }
        }
        public virtual IPersistentDataTransducer this[string id]
        {
            get
            {
                // Scans from index 0, so the first of any duplicate Ids wins; null means no match.
                Int32 iLen = Count;
                for (Int32 i = 0; i < iLen; i++)
                    if (this[i].Id == id)
                        return (this[i]);
                return (null);
            }
        }
        // Prevents default constructor
        internal PersistentDataTransducerCollection()
        {
        }
    }
}
