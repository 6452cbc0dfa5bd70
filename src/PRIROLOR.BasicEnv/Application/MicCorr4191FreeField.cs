/*
 * Makes a fixed correction profile available through IMicCorrections; callers read sixteen
 * coefficients by index, and four scalar settings and an under-range grid by property.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4191(FreeField) is a "mic. corr table" (!!!) fitting a 4191 array in free field
    /// </summary>
    class MicCorr4191FreeField : IMicCorrections
    {
        /// <summary>
        /// Through the signed cast in MicCorr, 0xFFF5B445 becomes -674747 and 0xFFF0714C likewise
        /// comes out negative, while 0x400000 stays 4194304.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0xEAC2C,   
                                            0xFFF5B445, 0x3DC203, 0xFFF0714C, 0xD6C40,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0, 0x400000}; 

        /// <summary>
        /// Default false, so PrIHFCalEnable reports false.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Yields 32768 for the level in the note below: 256 / 256 * 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9890, -9470, -9890 }, // A
                                                   { -9750, -9890, -9320, -9890 } }; // B

        public int Length()
        {
            return micCorrections.Length;
        }

        /// <summary>
        /// Throws IndexOutOfRangeException for indices outside 0 to 15.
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
        /// Returns the field's array itself.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
