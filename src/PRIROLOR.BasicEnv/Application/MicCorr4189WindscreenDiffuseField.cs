namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4189A(1/2,WindscreenDiffuseField) is a "mic. corr table" (!!!) fitting a 4189A array with windscreen and diffuse field
    /// </summary>
    class MicCorr4189WindscreenDiffuseField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. Words such as 0xFF963331 and
        /// 0xFFD6754D read as negative ints through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x2BF86F,   
                                            0xFF963331, 0x4520DA, 0xFFDA0BB7, 0x5EA7CF,   
                                             0, 0, 0x400000, 0,   
                                            0, 0x43EA5, 0xFFD6754D, 0x654C0E};  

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
            // Always 16 entries, so valid MicCorr indexes are 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The cast is unchecked, so 0xFFDA0BB7 returns a negative int. Indexes outside 0..15
            // throw IndexOutOfRangeException.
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
            // Returns the stored array itself, so writes by a caller alter these limits for all
            // later users.
            get { return underRangeLimits; }
        }
    }
}
