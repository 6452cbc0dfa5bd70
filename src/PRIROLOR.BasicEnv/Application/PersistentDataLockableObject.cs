/*
 * Keeps counts of shared and exclusive locks for one persistent data object. Any number of shared
 * locks can be held together. An exclusive lock is granted only when no lock of either kind is
 * held, and while it is held every further request is refused. Lock takes the owning
 * PersistentData's lockObject around the check and the count update, then returns a
 * PersistentDataLock handle, or null when refused; InternalLock and InternalUnlock do no locking
 * themselves.
 */
using System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
   public abstract class PersistentDataLockableObject : IPersistentDataLockableObject
   {
      #region construction und destruction
      /// <summary>
      /// Initializes a new instance of the PersistentDataLockableObject class.
      /// </summary>
      internal PersistentDataLockableObject(PersistentData persistentData, PersistentDataObjectType objectType)
      {
        this.persistentData = persistentData;
        this.objectType = objectType;
      }
      #endregion

      #region internal state
      private int sharedLockCount;
      private int exclusiveLockCount;
      #endregion

      #region state
      /// <summary>
      /// True while an exclusive lock is held, even with no shared locks.
      /// </summary>
      internal bool HasSharedLock { get { return (sharedLockCount + exclusiveLockCount) > 0; } }
      internal bool HasExclusiveLock { get { return exclusiveLockCount > 0; } }

      internal bool LockPossible(PersistentDataLockType lockType)
      {
        // Gives the same answer as InternalLock without changing any count; for example, with two
        // shared locks held, an exclusive request returns false.
        if (exclusiveLockCount > 0) return false;
        if (lockType == PersistentDataLockType.Exclusive)
        {
          if (sharedLockCount > 0) return false;
        }
        return true;
      }

      public virtual bool InternalLock(PersistentDataLockType lockType)
      {
        // Because any exclusive lock blocks all requests, the exclusive count never goes above 1
        // through this method.
        if (exclusiveLockCount > 0) return false;
        switch (lockType)
        {
          case PersistentDataLockType.Shared:
            sharedLockCount++;
            break;

          case PersistentDataLockType.Exclusive:
            if (sharedLockCount > 0) return false;
            exclusiveLockCount++;
            break;
        }

        return true;
      }

      public virtual void InternalUnlock(PersistentDataLockType lockType)
      {
        switch (lockType)
        {
          case PersistentDataLockType.Shared:
            // Unlocking when the count is already zero is ignored, and nothing checks that this
            // caller took the lock.
            if (sharedLockCount > 0) sharedLockCount--;
            break;

          case PersistentDataLockType.Exclusive:
            if (exclusiveLockCount > 0) exclusiveLockCount--;
            break;
        }
      }
      #endregion

      #region IPersistentDataLockableObject members
      public IPersistentDataLock Lock(PersistentDataLockType lockType)
      {
        lock (persistentData.lockObject)
        {
          // A conflicting request is refused at once with null; it does not wait for the lock to
          // be released.
          if (!InternalLock(lockType)) return null;
          return new PersistentDataLock(persistentData, lockType, this);
        }
      }
      #endregion

      #region object members
      protected PersistentDataObjectType objectType;
      protected PersistentData persistentData;
      #endregion
   }
}
