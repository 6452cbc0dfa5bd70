namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4184A(1/2, Deg0, DifuseField) is a "mic. corr table" (!!!) fitting a 4184A array in 0 deg diffuse field
    /// </summary>
    class MicCorr4184ADeg0DiffuseField : IMicCorrections
    {
        /// <summary>
        /// The values are identical to the 90 degree diffuse table. High-bit words such as
        /// 0xFF800000 read as -8388608 through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x29577C,   
                                            0xFF9DCFB9, 0x47F386, 0xFFDC6B2D, 0x547A17,   
                                             0x34A48E, 0xFF800000, 0x4C2084, 0xFFD62924,   
                                            0x690464, 0, 0, 0x40E06A}; 

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration is off.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Overload input level is 3298935 * 128 = 422263680, following the rule below.
        /// </summary>
        int overloadLimit = 3298935;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).
        
        short[,] underRangeLimits = new short[,] { { -9340, -9500, -9020, -9500 }, // A
                                                   { -9340, -9500, -8940, -9500 } };// B

        public int Length()
        {
            // Always 16 entries, so valid MicCorr indexes are 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The cast keeps the bit pattern, so 0xFF9DCFB9 returns a negative int. Indexes
            // outside 0..15 throw IndexOutOfRangeException.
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
            // Hands out the stored array, not a copy. A caller's writes alter this table for all
            // later users.
            get { return underRangeLimits; }
        }
    }
}
