using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Streamer bits of the NMTStatus output parameter.
    /// </summary>
    [Flags]
    public enum StreamerState
    {
        /// <summary>
        /// Set while no streamer is running (the status panel shows it as an error); the same bit
        /// the machine sets with "|= 2" when the streamer goes away.
        /// </summary>
        Error = 0x2
    }
}
