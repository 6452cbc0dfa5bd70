namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4190(WindscreenDiffuseField) is a "mic. corr table" (!!!) fitting a 4190 array in diffuse field with windscreen
    /// </summary>
    class MicCorr4190WindscreenDiffuseField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFF962122
        /// read as negative ints through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x2BB7BF,   
                                            0xFF962122, 0x465B7F, 0xFFDB52DB, 0x5C78C5,   
                                             0, 0, 0x400000, 0,   
                                            0, 0x3F636, 0xFFD83273, 0x63D757}; 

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

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9470, -9890 }, // A
                                                   { -9750, -9880, -9310, -9890 } }; // B

        public int Length()
        {
            // Always 16 entries. Valid MicCorr indexes are 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The cast returns 0xFFD83273 as a negative int. An out-of-range index throws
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
            // Hands out the stored array itself, so a caller's writes alter these limits for all
            // later users.
            get { return underRangeLimits; }
        }
    }
}
