namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4184A(1/2, Deg90, FreeField) is a "mic. corr table" (!!!) fitting a 4184A array in 90 deg free field
    /// </summary>
    class MicCorr4184ADeg90FreeField : IMicCorrections
    {
        /// <summary>
        /// Sixteen words. 0xFF800000 reads as -8388608 through MicCorr, and the other high-bit
        /// words also turn negative.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x300622,   
                                            0xFF9779AC, 0x4647C0, 0xFFD653C2, 0x5BE4B0,   
                                            0x35A70C, 0xFF800000, 0x4B1E7F, 0xFFD6069F,   
                                            0x691151, 0, 0, 0x47C9C5}; 

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration stays
        /// disabled.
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
            // Always 16 entries, so MicCorr accepts indexes 0..15 only.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast returns 0xFF9779AC as a negative int. An index past 15 throws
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
            // Returns the live 2 by 4 array, so writes by a caller persist for every later reader.
            get { return underRangeLimits; }
        }
    }
}
