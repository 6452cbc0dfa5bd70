/*
 * Supplies one constant correction profile through IMicCorrections: indexed coefficients, a
 * calibration flag, separate normal and extended filter values, an overload limit and a two-row
 * under-range grid.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4193(DiffuseField) is a "mic. corr table" (!!!) fitting a 4193 array in diffuse field
    /// </summary>
    class MicCorr4193DiffuseField : IMicCorrections
    {
        /// <summary>
        /// The int cast in MicCorr turns 0xFFC0011A into -4194022, and 0xFFE5EF11 also comes out
        /// negative; entries under 0x80000000 keep their value.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0,    
                                            0xFFE5EF11, 0x3CDB6A, 0, 0x16E46C, 
                                             0, 0xFFC0011A, 0x400099, 0,   
                                            0x3FFF7F, 0x714CD, 0xBDEBB, 0x38AA9D};  

        bool prIHFCalEnable;
        int normal = 824;
        /// <summary>
        /// Differs from normal here, so HPFnormal and HPFextended return 824 and 439.
        /// </summary>
        int extended = 439;
        /// <summary>
        /// The level in the note below is 256 / 256 * 32768 = 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9890, -9470, -9890 }, // A
                                                   { -9750, -9890, -8970, -9890 } }; // B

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

        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
