namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4189A(1/2, WindscreenFreeField) is a "mic. corr table" (!!!) fitting a 4189A array and windscreen in free field
    /// </summary>
    class MicCorr4189WindscreenFreeField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFF9FDC4B
        /// read as negative through MicCorr, while 0x31997 stays positive.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x272AA6,   
                                            0xFF9FDC4B, 0x3E14F4, 0xFFDA925A, 0x5FF17D,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0x31997, 0x419C55}; 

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

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9460, -9880 }, // A
                                                   { -9750, -9880, -9350, -9880 }  }; // B

        public int Length()
        {
            // Always 16 entries, so MicCorr accepts indexes 0..15 only.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast keeps the bit pattern, so high-bit words come back negative. An
            // index past 15 throws IndexOutOfRangeException.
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
            // Returns the live array, not a copy. A caller's writes change these limits for every
            // later reader.
            get { return underRangeLimits; }
        }
    }
}
