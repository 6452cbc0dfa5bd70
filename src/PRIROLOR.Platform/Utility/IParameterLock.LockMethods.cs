/*
 * Declares the lock contract that the parameter interfaces inherit, hidden from COM. Timed Lock
 * forms return a bool for the caller to check, untimed ones return nothing, and writeLock selects
 * the kind of lock.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterLock</B>.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterLock
    {
        bool Lock(bool writeLock, TimeSpan timeout);

        bool Lock(bool writeLock, int timeoutMs);

        bool Lock(TimeSpan timeout);

        bool Lock(int timeoutMs);

        void Lock(bool writeLock);

        void Lock();

        void Unlock(bool writeLock);

        void Unlock();
    };
}
