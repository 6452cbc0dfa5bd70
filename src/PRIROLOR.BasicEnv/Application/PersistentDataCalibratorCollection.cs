/*
 * Holds calibrators in the ArrayList behind CollectionBase. Adding, removing and sorting are
 * internal, while public access is read-only through indexers. The lookup indexers scan linearly
 * by serial number, family, family with type, or transducer with type, and return the first match
 * or null. A hand-written enumerator walks the same inner list by position.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
    public class PersistentDataCalibratorCollection : CollectionBase, IPersistentDataCalibratorCollection
    {
        /// <summary>
        /// Starts before the first item at position -1, so Current is only valid after MoveNext has
        /// returned true. It reads the live inner list with no change check, so items added or
        /// removed during enumeration are seen directly.
        /// </summary>
        public class PersistentDataCalibratorEnumerator : IEnumerator
        {
            private int m_Position = -1;
            private PersistentDataCalibratorCollection m_Collection;

            public object Current
            {
                get
                {
                    return m_Collection.InnerList[m_Position];
                }
            }

            public bool MoveNext()
            {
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

            internal PersistentDataCalibratorEnumerator(PersistentDataCalibratorCollection collection)
            {
                this.m_Collection = collection;
            }
        }

        /// <summary>
        /// Null is rejected with ArgumentNullException; otherwise the item's index in the inner
        /// list is returned.
        /// </summary>
        internal virtual int Add(IPersistentDataCalibrator obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "Object added must not be null");
            }
            return InnerList.Add(obj);
        }

        internal virtual void Remove(IPersistentDataCalibrator obj)
        {
            // ArrayList.Remove drops the first equal item and does nothing when the item is
            // absent.
            InnerList.Remove(obj);
        }

        internal virtual void Sort()
        {
            // ArrayList.Sort with the default comparer requires the items to implement
            // IComparable.
            InnerList.Sort();
        }

        #region IPersistentDataCalibratorCollection Members

        public virtual IPersistentDataCalibrator this[int index]
        {
            get
            {
                // The cast requires each stored item to be a PersistentDataCalibrator, as are the
                // items the calibration setup builds.
                return (PersistentDataCalibrator)InnerList[index];
            }
        }

        public virtual IPersistentDataCalibrator this[string serialNo]
        {
            get
            {
                int count = Count;

                for (int i = 0; i < count; i++)
                {
                    // Exact string comparison; the first entry with that serial number wins.
                    if (this[i].SerialNo == serialNo)
                    {
                        return this[i];
                    }
                }
                return null;
            }
        }

        public virtual IPersistentDataCalibrator this[FamilyEnum family]
        {
            get
            {
                int count = Count;

                for (int i = 0; i < count; i++)
                {
                    // Ignores part flag, type and selection, so the first entry of the family in
                    // list order is returned.
                    if (this[i].Family == family)
                    {
                        return this[i];
                    }
                }
                return null;
            }
        }

        public virtual IPersistentDataCalibrator this[FamilyEnum family, PersistentDataCalibratorType calibratorType]
        {
            get
            {
                int count = Count;

                for (int i = 0; i < count; i++)
                {
                    if (this[i].Family == family && this[i].CalibratorType == calibratorType)
                    {
                        return this[i];
                    }
                }
                return null;
            }
        }

        public virtual IPersistentDataCalibrator this[IPersistentDataTransducer transducer, PersistentDataCalibratorType calibratorType]
        {
            get
            {
                int count = Count;
                bool isPart = false;

                // The part flag comes from the transducer's interface, as in the calibration
                // setup's filters; all three of family, part flag and type must match.
                if (transducer is IPersistentDataMicrophonePartTransducer)
                {
                    isPart = true;
                }
                for (int i = 0; i < count; i++)
                {
                    if (this[i].Family == transducer.Family && this[i].IsPart == isPart && this[i].CalibratorType == calibratorType)
                    {
                        return this[i];
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
