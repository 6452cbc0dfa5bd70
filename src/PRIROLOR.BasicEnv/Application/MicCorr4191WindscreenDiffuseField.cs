namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4191(WindscreenDiffuseField) is a "mic. corr table" (!!!) fitting a 4191 array in diffuse field with windscreen
    /// </summary>
    class MicCorr4191WindscreenDiffuseField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFF965AE1
        /// read as negative ints through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x2F60AE,   
                                            0xFF965AE1, 0x41CA64, 0xFFD3D47A, 0x64A592,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0xFFD9764F, 0x6689B9}; 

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

        short[,] underRangeLimits = new short[,] { { -9750, -9890, -9470, -9890 }, // A
                                                   { -9750, -9890, -9320, -9890 } }; // B

        public int Length()
        {
            // Always 16 entries. Valid MicCorr indexes are 0..15.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The cast returns 0xFFD3D47A as a negative int. Indexes outside 0..15 throw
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
            // Returns the stored array itself, so a caller's writes alter these limits for all
            // later users.
            get { return underRangeLimits; }
        }
    }
}
