namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4190(WindscreenFreeField) is a "mic. corr table" (!!!) fitting a 4190 array in free field with windscreen
    /// </summary>
    class MicCorr4190WindscreenFreeField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFFA5B4B2
        /// read as negative through MicCorr, while 0x41FB2 stays positive.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x220D3F,   
                                            0xFFA5B4B2, 0x3D5F94, 0xFFE053C1, 0x5A042D,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0x41FB2, 0x426E9B}; 

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration is off.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// Overload input level is floor(256 / 256 * 32768) = 32768, following the rule below.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9470, -9890 }, // A
                                                   { -9750, -9880, -9310, -9890 } }; // B

        public int Length()
        {
            // Always 16 entries, so MicCorr accepts indexes 0..15 only.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast keeps the bits, so 0xFFE053C1 returns a negative int. An index
            // past 15 throws IndexOutOfRangeException.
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
            // Returns the live array, not a copy. Writes by a caller change these limits for every
            // later reader.
            get { return underRangeLimits; }
        }
    }
}
