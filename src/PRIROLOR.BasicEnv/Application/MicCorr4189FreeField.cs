namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4189A(1/2, FreeField) is a "mic. corr table" (!!!) fitting a 4189A array in free field
    /// </summary>
    class MicCorr4189FreeField : IMicCorrections
    {
        /// <summary>
        /// The third row is 0, 0, 0x400000, 0, the same as the identity row in DirectInput.
        /// High-bit words such as 0xFFF595E8 read as negative through MicCorr.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0xFD67E,   
                                            0x259F3D, 0x3978BC, 0xFFF595E8, 0xFFDB7BA1,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0xFFF925E0, 0x46DA20};

        /// <summary>
        /// This has no initializer, so it stays at the C# default of false and calibration is off.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// By the rule below, 256 gives an overload input level of floor(256 / 256 * 32768) =
        /// 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9460, -9880 }, // A
                                                   { -9750, -9880, -9350, -9880 } }; // B

        public int Length()
        {
            // Always 16 entries, so MicCorr accepts indexes 0..15 only.
            return micCorrections.Length;
        }

        public int MicCorr(int i)
        {
            // The unchecked cast keeps the bits, so 0xFFDB7BA1 returns a negative int. An index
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
            // Returns the live array, so a caller's writes change these limits for every later
            // reader.
            get { return underRangeLimits; }
        }
    }
}
