/*
 * A held lock that reports its type and the locked object; being IDisposable lets a using block
 * scope it.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataLock : IDisposable
    {
        PersistentDataLockType LockType { get; }
        IPersistentDataLockableObject LockedObject { get; }
        void Unlock();
    }
} 
