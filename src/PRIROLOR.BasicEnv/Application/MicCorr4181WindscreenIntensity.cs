/*
 * Provides a fixed profile of correction data to code that works through IMicCorrections, reading
 * coefficients by index and the remaining settings by property.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4181 Windscreen Intensity is a "mic. corr table" (!!!) fitting a 4181 probe.
    /// </summary>
    class MicCorr4181WindscreenIntensity : IMicCorrections
    {
        /// <summary>
        /// The trailing comma after the last literal is legal in C# and adds no element, so the
        /// table still holds sixteen values; 0xFF800000 reads through MicCorr as -8388608.
        /// </summary>
        uint[] micCorrections = new uint[] {0x2D669D, 0,   0x12BAAE,   0,   
                                            0x400000, 0xFFED4552, 0xFFF8D371,   0x14B95C,
                                            0x302480, 0xFF800000, 0x5B50FB, 0xFFEBB347, 
                                            0x4700BF, 0x1CD5EC, 0xFFB5B03F, 0x7FFFFF,
          };

        /// <summary>
        /// The four scalar settings are plain instance fields, assigned once here and never changed
        /// by this class.
        /// </summary>
        bool prIHFCalEnable = true;
        int normal = 1647;
        int extended = 1647;
        int overloadLimit = 2997353;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).
        
        short[,] underRangeLimits = new short[,] { { -5000, -5000, -5000, -5000 }, // A
                                                   { -5000, -5000, -5000, -5000 } };// B

        public int Length()
        {
            return micCorrections.Length;
        }

        /// <summary>
        /// Unchecked uint-to-int cast: entries at 0x80000000 and above come back negative.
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

        public short[,] UnderrangeLimits
        {
            get { return underRangeLimits; }
        }
    }
}
