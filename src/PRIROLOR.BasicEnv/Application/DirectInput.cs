namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// DirectInput is a "mic. corr table" (!!!) that passes every input through uncorrected.
    /// </summary>
    class DirectInput : IMicCorrections
    {
        /// <summary>
        /// Sixteen raw words read as four rows of four. Only the diagonal holds 0x400000 (4194304),
        /// and every other entry is zero. Values at or above 0x80000000 would turn negative when
        /// read through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0,    // I
                                            0, 0x400000, 0, 0,    // I
                                            0, 0, 0x400000, 0,    // I
                                            0, 0, 0, 0x400000};   // I

        /// <summary>
        /// This has no initializer, so it keeps the C# default of false and calibration stays
        /// disabled.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 110;
        /// <summary>
        /// By the rule below, 256 gives floor(256 / 256 * 32768) = 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9770, -9910, -9500, -9910 },  // A
                                                   { -9770, -9910, -9500, -9910 }};// B

        public int Length()
        {
            // Always 16 for this table. Callers should use it as the bound for MicCorr indexes.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // Indexes outside 0..15 throw IndexOutOfRangeException. The unchecked cast keeps the
            // bit pattern unchanged.
            return (int)micCorrections[i];
        }

        public bool PrIHFCalEnable
        {
            get { return this.prIHFCalEnable; }
        }

        public int HPFnormal
        {
            get { return normal;}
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
            // Returns the live array, not a copy. Writes by a caller change the limits seen by
            // every later reader.
            get { return underRangeLimits; }
        }
    }
}
