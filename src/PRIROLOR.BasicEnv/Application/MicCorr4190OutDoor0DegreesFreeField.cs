/*
 * Returns a constant set of correction values through IMicCorrections: indexed coefficients plus a
 * flag, two filter values, an overload limit and a two-by-four under-range grid.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4190(OutDoor0DegreesFreeField) is a "mic. corr table" (!!!) fitting a 4190 array in outdoor 0 degrees free field
    /// </summary>
    class MicCorr4190OutDoor0DegreesFreeField : IMicCorrections
    {
        /// <summary>
        /// Read through MicCorr as signed ints, so 0xFFF93B79 gives -443527; the hex form is kept
        /// in uint because such literals do not fit int.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x148750,   
                                            0x3B988, 0x3A89D9, 0xFFF3F9D6, 0xFFF93B79,   
                                             0, 0, 0x400000, 0,   
                                            0, 0x14A8B, 0xFFE96DCA, 0x5547AC}; 

        /// <summary>
        /// Left at the bool default, false.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9470, -9890 }, // A
                                                   { -9750, -9880, -9310, -9890 } }; // B

        public int Length()
        {
            return micCorrections.Length;
        }

        /// <summary>
        /// No bounds check of its own; an index past 15 raises IndexOutOfRangeException from the
        /// array.
        /// </summary>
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
        /// Callers get the field's array by reference.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
