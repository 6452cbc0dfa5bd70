/*
 * Keeps a user's devices in the CollectionBase inner list, which only code in this assembly fills,
 * through Add and Remove. Devices are looked up by position, name or Guid; the name and Guid
 * lookups scan in order and return the first match, or null when nothing matches.
 */
using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The devices of a user, addressed by position or by name (names compare without
    /// regard to case, as the folder names on the disk do).
    /// </summary>
    public class PersistentDataDeviceCollection : CollectionBase, IPersistentDataDeviceCollection
    {
        /// <summary>
        /// Walks the live inner list by position, not a copy, so devices added or removed during
        /// enumeration change what it returns. Reading Current before the first MoveNext, or after
        /// Reset, indexes position -1 and throws.
        /// </summary>
        public class PersistentDataDeviceEnumerator : IPersistentDataDeviceEnumerator
        {
            private readonly PersistentDataDeviceCollection collection;
            private int position = -1;

            internal PersistentDataDeviceEnumerator(PersistentDataDeviceCollection collection)
            {
                this.collection = collection;
            }

            public IPersistentDataDevice Current
            {
                get { return (IPersistentDataDevice)collection.InnerList[position]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // At the last item, MoveNext returns false and leaves the position where it is, so
                // later calls keep returning false.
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

        internal int Add(IPersistentDataDevice device)
        {
            // Returns the position of the new device in the list, as ArrayList.Add does.
            return InnerList.Add(device);
        }

        internal void Remove(IPersistentDataDevice device)
        {
            InnerList.Remove(device);
        }

        public new IPersistentDataDeviceEnumerator GetEnumerator()
        {
            return new PersistentDataDeviceEnumerator(this);
        }

        public IPersistentDataDevice this[int index]
        {
            get { return (IPersistentDataDevice)InnerList[index]; }
            set { InnerList[index] = value; }
        }

        public IPersistentDataDevice this[string name]
        {
            get
            {
                // If two devices have names that differ only in case, the one added earlier is
                // returned.
                foreach (IPersistentDataDevice device in InnerList)
                {
                    if (string.Compare(device.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return device;
                }
                return null;
            }
        }

        public IPersistentDataDevice this[Guid guid]
        {
            get
            {
                foreach (IPersistentDataDevice device in InnerList)
                {
                    if (device.Guid == guid)
                        return device;
                }
                return null;
            }
        }
    }
}
