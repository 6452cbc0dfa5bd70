/*
 * Keeps remote jobs in the base collection's InnerList, and internal callers add or remove them
 * through AddJob and RemoveJob, which forward to the protected overrides. Add rejects null jobs,
 * while the string indexer finds a job by name with a linear scan.
 */
using System;
using System.Diagnostics.Contracts;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Dispatcher;
using PRIROLOR.BasicEnv.DataStorage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Type-safe collection of <see cref="PersistentDataJobRemote" />.
    /// </summary>
    public class PersistentDataJobCollectionRemote : PersistentDataJobCollection
	{
        public PersistentDataJobCollectionRemote() 
			{
			}
        #region Internal Methods
        internal int AddJob(IPersistentDataJob obj)
        {
            return Add(obj);
        }
        internal void RemoveJob(IPersistentDataJob obj)
        {
            Remove(obj);
        }

        #endregion

        #region Protected Methods

        protected override int Add(IPersistentDataJob obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj", "Object added must not be null");
            }

            // The index that InnerList reports for the stored job is handed back unchanged to
            // AddJob's caller.
            return InnerList.Add(obj);
        }

        protected override void Remove(IPersistentDataJob obj)
        {
            InnerList.Remove(obj);
        }

        #endregion

        /// <summary>
        /// Item for given key.
        /// </summary>
        /// <param name="name">Name to search.</param>
        /// <returns><see cref="PersistentDataJobRemote"/>Job</returns>
        public override IPersistentDataJob this[string name]
		{
			get
			{
                // The scan runs from index 0 up to the Count taken when the loop starts. String ==
                // compares by ordinal, so the first matching job is returned and any later
                // duplicates are never reached.
                for (int i = Count, j = 0; j < i; j++)
				{
					// An exception from reading an entry or its Name is swallowed, so that entry
					// is skipped and the scan goes on.
					try
					{
                        if (this[j].Name == name)
						{
							return this[j];
						}
					}
					catch{}
				}

				// Null means nothing matched, which includes an empty collection.
				return null;
			}
		}
	}
}
