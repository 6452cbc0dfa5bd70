/*
 * Holds storage signal groups in a CollectionBase list and gives typed access by position or by
 * name, plus its own enumerator over the same list.
 */
#region Using directives

using System;
using System.Collections;

#endregion

namespace PRIROLOR.BasicEnv.Storage
{
    /// <summary>
    /// Collection of SignalGroups for an open session presently open for a disk file
    /// </summary>
    public class SignalGroupCollection : CollectionBase, IStorageSignalGroupCollection
    {
        #region Constructors

        public SignalGroupCollection()
        {
        }

        /// <summary>
        /// Both bulk constructors fill InnerList directly and so skip the null check in Add; the
        /// ArrayList one throws InvalidCastException on an element that is not an
        /// IStorageSignalGroup.
        /// </summary>
        public SignalGroupCollection(IStorageSignalGroup[] objects)
        {
            for (int i = 0; i < objects.Length; i++)
            {
                InnerList.Add(objects[i]);
            }
        }

        public SignalGroupCollection(ArrayList objects)
        {
            foreach (object obj in objects)
            {
                InnerList.Add((IStorageSignalGroup)obj);
            }
        }

        #endregion

        #region Operations [Add|Remove|contains]

        public virtual int Add(IStorageSignalGroup obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "Object added must not be null");
            }
            return InnerList.Add(obj);
        }

        public virtual void Remove(IStorageSignalGroup obj)
        {
            InnerList.Remove(obj);
        }

        #endregion

        #region IStorageSignalGroupCollection Members

        IStorageSignalGroupEnumerator IStorageSignalGroupCollection.GetEnumerator()
        {
            return new SignalGroupCollection.SignalGroupEnumerator(this);
        }

        public virtual IStorageSignalGroup this[int index]
        {
            get { return ((IStorageSignalGroup)(InnerList[index])); }
            // Unlike Add, the setter does not check for null.
            set { InnerList[index] = value; }
        }

        /// <summary>
        /// Linear search with case-sensitive comparison; returns the first group with that name, or
        /// null when none matches.
        /// </summary>
        public virtual IStorageSignalGroup this[string name]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Name == name)
                    {
                        return this[i];
                    }
                }
                return null;
            }
        }
        #endregion

        #region IStorageSignalGroupEnumerator Interface

        /// <summary>Enumerator for the SignalGroups in a collection
        /// </summary>
        public class SignalGroupEnumerator : IStorageSignalGroupEnumerator
        {
            /// <summary>
            /// Reads the live InnerList, so adding or removing groups during enumeration changes
            /// what it returns rather than failing.
            /// </summary>
            private SignalGroupCollection m_Collection;
            /// <summary>
            /// -1 means before the first element; reading Current in that state indexes -1, and the
            /// list throws ArgumentOutOfRangeException.
            /// </summary>
            private int m_Position = -1;

            internal SignalGroupEnumerator(SignalGroupCollection Collection)
            {
                m_Collection = Collection;
            }

            public object Current
            {
                get { return m_Collection.InnerList[m_Position]; }
            }

            public bool MoveNext()
            {
                // In a non-empty list the position never moves past the last element, so after
                // MoveNext returns false Current still gives the last group.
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

            IStorageSignalGroup IStorageSignalGroupEnumerator.Current
            {
                get { return (IStorageSignalGroup)m_Collection.InnerList[m_Position]; }
            }
        }

        #endregion
    }
}
