/*
 * Keeps the users of one persistent data in CollectionBase's InnerList, and only code inside the
 * assembly adds or removes entries, through the internal Add and Remove. The typed enumerator
 * walks InnerList by position. The string indexer scans the list for the first name that matches,
 * ignoring case, and returns null when none does.
 */
using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The users of a persistent data, addressed by position or by name (names compare without
    /// regard to case, as the folder names on the disk do).
    /// </summary>
    public class PersistentDataUserCollection : CollectionBase, IPersistentDataUserCollection
    {
        public class PersistentDataUserEnumerator : IPersistentDataUserEnumerator
        {
            private readonly PersistentDataUserCollection collection;
            /// <summary>
            /// Starts before the first entry, so Current is valid only after MoveNext has returned
            /// true.
            /// </summary>
            private int position = -1;

            internal PersistentDataUserEnumerator(PersistentDataUserCollection collection)
            {
                this.collection = collection;
            }

            public IPersistentDataUser Current
            {
                get { return (IPersistentDataUser)collection.InnerList[position]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // With two users, position goes from -1 to 0 to 1, and the third call returns
                // false with position left at 1. Entries are read live from InnerList, so changes
                // made to the list during enumeration are seen, not reported.
                if (position < collection.InnerList.Count - 1)
                {
                    position++;
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                position = -1;
            }
        }

        internal int Add(IPersistentDataUser user)
        {
            // Writing to InnerList directly does not run CollectionBase's OnInsert and OnValidate
            // hooks.
            return InnerList.Add(user);
        }

        internal void Remove(IPersistentDataUser user)
        {
            InnerList.Remove(user);
        }

        public new IPersistentDataUserEnumerator GetEnumerator()
        {
            return new PersistentDataUserEnumerator(this);
        }

        public IPersistentDataUser this[int index]
        {
            get { return (IPersistentDataUser)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        public IPersistentDataUser this[string name]
        {
            get
            {
                foreach (IPersistentDataUser user in InnerList)
                {
                    // When two users differ only in case, the one earlier in the list is returned.
                    if (string.Compare(user.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return user;
                }
                return null;
            }
        }
    }
}
