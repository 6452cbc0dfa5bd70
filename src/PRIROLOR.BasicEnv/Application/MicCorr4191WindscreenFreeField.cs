namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4191(WindscreenFreeField) is a "mic. corr table" (!!!) fitting a 4191 array in free field with windscreen
    /// </summary>
    class MicCorr4191WindscreenFreeField : IMicCorrections
    {
        /// <summary>
        /// The third row is the identity row 0, 0, 0x400000, 0. High-bit words such as 0xFF965B9E
        /// and 0xFFFDF662 read as negative through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x2E32FD,   
                                            0xFF965B9E, 0x412518, 0xFFD49BEA, 0x65B063,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0xFFFDF662, 0x42099E}; 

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

        short[,] underRangeLimits = new short[,] { { -9750, -9890, -9470, -9890 }, // A
                                                   { -9750, -9890, -9320, -9890 } }; // B

        public int Length()
        {
            // Always 16 entries, so MicCorr accepts indexes 0..15 only.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast keeps the bit pattern, so 0xFFD49BEA returns a negative int. An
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
            // Returns the live array, not a copy. Writes by a caller change these limits for every
            // later reader.
            get { return underRangeLimits; }
        }
    }
}
