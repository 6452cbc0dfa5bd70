namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4189A(1/2, DiffuseField) is a "mic. corr table" (!!!) fitting a 4189A array in diffuse field
    /// </summary>
    class MicCorr4189DiffuseField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFFD039E6
        /// become negative ints through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x173BF7,   
                                            0x2CE125, 0x3FB316, 0xFFEBF5E8, 0xFFD039E6,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0xFFD8AF3D, 0x6750C3}; 

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration stays
        /// disabled.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Overload input level is 256 / 256 * 32768 = 32768, following the rule below.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9460, -9880 }, // A
                                                   { -9750, -9880, -9350, -9880 } }; // B

        public int Length()
        {
            // Always 16 entries. Valid MicCorr indexes are 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The cast returns 0xFFEBF5E8 as a negative int. An out-of-range index throws
            // IndexOutOfRangeException.
            return (int)micCorrections[i];
        }

        public bool PrIHFCalEnable
        {
            get { return this.prIHFCalEnable; }
        }

        public int HPFnormal
        {
            get { return normal; }
        }

        public int HPFextended
        {
            get { return extended; }
        }

        public int OverloadLimit
        {
            get { return overloadLimit; }
        }

        public short[,] UnderrangeLimits
        {
            // Hands out the stored 2 by 4 array, not a copy. Writes through it persist for all
            // later readers.
            get { return underRangeLimits; }
        }
    }
}
