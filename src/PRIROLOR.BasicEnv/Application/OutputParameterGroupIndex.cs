using System;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Flag enumerator of output parameter groups. Remember to update the prfile
    /// framework in case changes are made to this enum.
    /// </summary>
    [Flags]
    public enum OutputParameterGroupIndex
    {
        /// <summary>
        /// These are indexes, not bits: Total is 0 and Report is 3, which equals Logged OR Fast,
        /// despite the Flags attribute.
        /// </summary>
        Total = 0,
        Logged = 1,
        Fast = 2,
        Report = 3,
        None = -1
    }
}
