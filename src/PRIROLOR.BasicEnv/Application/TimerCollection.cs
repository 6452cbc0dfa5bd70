using System;
using System.Collections.Generic;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Containter class for timer information
    /// </summary>
    internal class TimerCollection : CollectionBase
    {
        // A hashtable to store each key in
        protected Hashtable hashTableName;

        /// <summary>
        /// Add a timer to the collection
        /// </summary>
        /// <param name="obj">Timer to add</param>
        /// <returns>Position at which the timer was inserted.</returns> 
        protected internal int Add(TimerControl.TimerInformation obj) {
            if (obj == null)
                throw new ArgumentNullException("obj", "Object added must not be null");

            // Adding to the hashtable first means a duplicate ID throws before the list changes,
            // so the two stay in step.
            hashTableName.Add(obj.ID, obj);
            return (InnerList.Add(obj));
        }

        /// <summary>
        /// Remove a timer from the collection.
        /// </summary>
        /// <param name="obj">The timer to remove</param>
        protected internal void Remove(TimerControl.TimerInformation obj) {
            // Removes by ID and by reference; a timer that is not present leaves both unchanged.
            hashTableName.Remove(obj.ID);
            InnerList.Remove(obj);
        }

        /// <summary>
        /// Indexer for TimerInformation classes. Indexation by number.
        /// </summary>
        public TimerControl.TimerInformation this[int index] {
            get {
                return ((TimerControl.TimerInformation)InnerList[index]);
            }
            set {
                // Replacing by index keeps the hashtable in step; the new ID must not belong to
                // another entry or Add throws.
                hashTableName.Remove(((TimerControl.TimerInformation)InnerList[index]).ID);
                hashTableName.Add(value.ID, value);
                InnerList[index] = value;
            }
        }

        /// <summary>
        /// Indexer for TimerInformation classes. Indexation by ID.
        /// </summary>
        public TimerControl.TimerInformation this[string ID] {
            get {
                return ((TimerControl.TimerInformation)hashTableName[ID]);
            }
        }

        /// <summary>
        /// Sort the collection by name.
        /// </summary>
        public void SortByName() {
            // Sorting only reorders the list; the hashtable is keyed by ID, so ID lookups are
            // unaffected.
            InnerList.Sort(new TimerComparer());
        }

        /// <summary>
        /// Keeps the hashtable in step when the inherited Clear is used.
        /// </summary>
        protected override void OnClearComplete() {
            hashTableName.Clear();
        }

        /// <summary>
        /// Keeps the hashtable in step when the inherited RemoveAt is used.
        /// </summary>
        protected override void OnRemoveComplete(int index, object value) {
            hashTableName.Remove(((TimerControl.TimerInformation)value).ID);
        }

        #region Constructor
        public TimerCollection() {
            hashTableName =new Hashtable();
        }
        #endregion
    }
}
