using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Flags describing a persistent data instance
    /// </summary>
    [Flags]
    public enum PersistentDataFlags
    {
        /// <summary>
        /// Single-bit flags describing the data store; they may be combined.
        /// </summary>
        None = 0,
        IsInstrument = 1,
        IsStorageCard = 2,
        IgnoreWriteOnReadOnlyDevice = 4
    }
}
