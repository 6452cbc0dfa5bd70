/*
 * InternalLock and InternalUnlock take the lock type directly, while Lock returns an
 * IPersistentDataLock handle whose LockedObject is typed as this interface.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataLockableObject
    {
        bool InternalLock(PersistentDataLockType lockType);
        void InternalUnlock(PersistentDataLockType lockType);
        IPersistentDataLock Lock(PersistentDataLockType lockType);
    }
} // PRIROLOR.BasicEnv.Application
