using System;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// The implementation of the persistent data lock
    /// </summary>
	internal class PersistentDataLock : IPersistentDataLock
	{
        private PersistentData persistentData;
        private PersistentDataLockType lockType;
        private IPersistentDataLockableObject lockedObject;
		private bool isLocked;
		private bool disposed;

        /// <summary>
        /// Constructor. Set initial state to locked
        /// </summary>
        /// <param name="persistentData">Object that locks the object</param>
        /// <param name="lockType">Type of lock</param>
        /// <param name="lockedObject">Object that is locked</param>
        public PersistentDataLock(PersistentData persistentData, PersistentDataLockType lockType, IPersistentDataLockableObject lockedObject)
        {
            this.persistentData = persistentData;
            this.lockType = lockType;
            this.lockedObject = lockedObject;

            // The lock is created already held. The caller must call Unlock or Dispose, or the
            // finalizer will report an error.
            this.isLocked = true;
        }
		#region ILock Members
		/// <summary>
        /// Gets the lock type
        /// </summary>
        public PersistentDataLockType LockType
        {
			get { return this.lockType; }
		}
		/// <summary>
        /// Gets the locked object
        /// </summary>
        public IPersistentDataLockableObject LockedObject
        {
            get { return this.lockedObject; }
		}
		/// <summary>
		/// Unlocks the locked object
		/// </summary>
        public void Unlock()
        {
			lock (persistentData.lockObject)
			{
                // A repeated Unlock is a no-op, so Dispose after Unlock is fine.
                if (!isLocked)
                {
					return;
				}

                lockedObject.InternalUnlock(lockType);

                // The flag is cleared only after InternalUnlock returns. If that call throws, the
                // lock still counts as held.
                isLocked = false;
			}
		}
		/// <summary>
		/// Dispose. Unlocks the lock if it is still locked.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			this.Dispose(true);
		}
		/// <summary>
		/// Actual dispose implementation. If the lock is still locked when called from the finalizer it reports an error through the trace listeners.
		/// </summary>
		/// <param name="disposing">True if being disposed by program</param>
		public void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				// The flag is set before any work, so a second Dispose does nothing, even if the
				// first one threw.
				this.disposed = true;

                lock (this)
				{
					if (disposing)
					{
						this.Unlock();
					}
					// This reports only when called from the finalizer, because the disposing path
					// has just unlocked.
					if (this.isLocked)
					{
						System.Diagnostics.Trace.TraceError("PersistentDataLock: Lock was not unlocked before object was garbage collected! Locktype is " + this.lockType.ToString());
					}
				}
			}
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~PersistentDataLock()
		{
			Dispose(false);
		}

		#endregion
	}
}
