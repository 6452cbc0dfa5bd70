using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Bits of the NMTStatus output parameter that the NMT measurement machine sets and clears.
    /// Bit 0x2 is the streamer error (StreamerState.Error), 0x4 the paused disk and 0x8 the home
    /// state, so the connection flag takes the next free bit.
    /// </summary>
    [Flags]
    public enum NMTStatusBitMask
    {
        /// <summary>
        /// Set while the automatic connection to the server is switched off.
        /// </summary>
        NMTConnDisabled = 0x10
    }
}
