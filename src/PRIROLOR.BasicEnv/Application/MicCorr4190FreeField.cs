/*
 * Exposes a fixed correction profile to IMicCorrections callers, who pull the sixteen coefficients
 * one index at a time and read the other settings through getters.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4190(FreeField) is a "mic. corr table" (!!!) fitting a 4190 array in free field
    /// </summary>
    class MicCorr4190FreeField : IMicCorrections
    {
        /// <summary>
        /// Stored as uint for the hex literals; the cast in MicCorr turns 0xFFFFE3FF into -7169 and
        /// leaves 0x1589AD as 1411501.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x1589AD,   
                                            0x7B2CE, 0x3D9499, 0xFFE9D8EB, 0xFFFB5601,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0xFFFFE3FF, 0x401C01}; 

        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Here the input level from the note below is 256 / 256 * 32768 = 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9470, -9890 }, // A
                                                   { -9750, -9880, -9310, -9890 } }; // B

        /// <summary>
        /// Always 16 for this table, the bound for the index MicCorr takes.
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
        /// Returns the stored array itself, so caller writes reach this instance.
        /// </summary>
        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
