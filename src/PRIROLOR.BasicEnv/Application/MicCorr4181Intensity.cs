/*
 * Carries one constant set of correction values for IMicCorrections: a coefficient table read by
 * index, plus scalar settings and a two-row, four-column under-range grid, all set by field
 * initializers.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4181 Intensity is a "mic. corr table" (!!!) fitting a 4181 probe.
    /// </summary>
    class MicCorr4181Intensity : IMicCorrections
    {
        /// <summary>
        /// MicCorr reinterprets each entry as a signed int, so 0xFFA182AD yields -6192467 while
        /// 0x7FFFFF stays 8388607.
        /// </summary>
        uint[] micCorrections = new uint[] {0x2DA082, 0, 0x12BAAE,   0,   
                                            0x400000, 0xFFED4552, 0, 0,   
                                            0x2473AD, 0xFFA182AD, 0x7FFFFF, 0xFFE7CAAD,  
                                            0x2654A6, 0, 0, 0x400000};

        bool prIHFCalEnable = true;
        int normal = 1647;
        int extended = 1647;
        int overloadLimit = 2997353;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -5000, -5000, -5000, -5000 }, // A
                                                   { -5000, -5000, -5000, -5000 } };// B

        /// <summary>
        /// Returns the table length, 16, which bounds the indices MicCorr accepts.
        /// </summary>
        public int Length()
        {
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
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

        /// <summary>
        /// Returns the live array; there is no setter, yet element writes by a caller still alter
        /// this instance.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
