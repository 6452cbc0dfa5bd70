/*
 * Holds one fixed set of correction settings behind IMicCorrections: sixteen coefficients read one
 * at a time by index, a calibration flag, two filter values, an overload limit and a two-by-four
 * grid of under-range limits, all set by field initializers.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4178 Intensity is a "mic. corr table" (!!!) fitting a 4178 probe.
    /// </summary>
    class MicCorr4178Intensity : IMicCorrections
    {
        /// <summary>
        /// Kept as uint so the literals above 0x7FFFFFFF compile; MicCorr casts each entry back to
        /// int, so in the default unchecked context 0xFFED4552 comes out as -1227438, the negative
        /// of 0x12BAAE in the first row.
        /// </summary>
        uint[] micCorrections = new uint[] {0x2D4552, 0, 0x12BAAE, 0,  
                                            0x400000, 0xFFED4552, 0, 0,  
                                            0, 0, 0x7E34EF, 0,   
                                            0xFFE6BA15, 0, 0, 0x400000};

        bool prIHFCalEnable = true;
        int normal = 1647;
        int extended = 1647;
        int overloadLimit = 2997353;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -5000, -5000, -5000, -5000 }, // A
                                                   { -5000, -5000, -5000, -5000 } };// B

        public int Length()
        {
            return micCorrections.Length;
        }

        /// <summary>
        /// Valid indices are 0 to 15, matching Length(); any other index throws
        /// IndexOutOfRangeException.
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

        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
