using System;
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Used to alter the bahaviour whan creating a new model
    /// </summary>
    [Flags]
    public enum ModelFlags
    {
        /// <summary>
        /// Bit flags that change how a new model is created; they may be combined.
        /// </summary>
        None = 0,

        /// <summary>
        /// Bit 0 has the value 1 and bit 1 the value 2, so together they give 3.
        /// </summary>
        ImmediateInitialization = 1 << 0,

        IgnoreWriteOnReadOnlyDevice = 1 << 1,
    }
}
