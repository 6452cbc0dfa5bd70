/*
 * Carries a fixed correction profile for IMicCorrections, read as sixteen indexed coefficients
 * plus get-only settings for calibration, filtering, overload and under-range limits.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4193(FreeField) is a "mic. corr table" (!!!) fitting a 4193 array in free field
    /// </summary>
    class MicCorr4193FreeField : IMicCorrections
    {
        /// <summary>
        /// Kept as uint for the hex literals; via MicCorr, 0xFFC00192 reads as -4193902 and
        /// 0x400021 as 4194337.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x37BE0,   
                                            0x85155, 0x223807, 0, 0x11FBB1,   
                                             0, 0xFFC00192, 0x400021, 0,   
                                            0x3FFF7F, 0, 0, 0x400000};  

        bool prIHFCalEnable;
        int normal = 824;
        /// <summary>
        /// Smaller than normal, so the two filter getters return different values, 824 and 439.
        /// </summary>
        int extended = 439;
        /// <summary>
        /// Works out to 32768 for the level in the note below.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9890, -9470, -9890 }, // A
                                                   { -9750, -9890, -8970, -9890 } }; // B

        /// <summary>
        /// Returns 16, the number of coefficients.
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
        /// Returns the stored array by reference.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
