using System;

namespace PRIROLOR.BasicEnv.Hardware
{
    /// <summary>
    /// Device level definitions used by the NMT averagers.
    /// </summary>
    public class DEVDef
    {
        /// <summary>
        /// The level value that marks a result as not available (short.MinValue, -32768).
        /// </summary>
        public static Int16 ErrorValGen()
        {
            return Int16.MinValue;
        }
    }
}
