/*
 * Serves one constant correction profile through IMicCorrections: sixteen coefficients fetched by
 * index, plus a calibration flag, two filter settings, an overload limit and a grid of under-range
 * limits.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// 4190(DiffuseField) is a "mic. corr table" (!!!) fitting a 4190 array in diffuse field
    /// </summary>
    class MicCorr4190DiffuseField : IMicCorrections
    {
        /// <summary>
        /// The int cast in MicCorr makes 0xFFF1D9F1 read as -927247; entries below 0x80000000 keep
        /// their value.
        /// </summary>
        uint[] micCorrections = new uint[] {0x400000, 0, 0, 0x1127AC,   
                                            0x3159CA, 0x3FC497, 0xFFF1D9F1, 0xFFCBE002,   
                                             0, 0, 0x400000, 0,   
                                            0, 0, 0xFFD8C8B2, 0x67374E}; 

        /// <summary>
        /// No initializer, so PrIHFCalEnable reports false.
        /// </summary>
        bool prIHFCalEnable;
        int normal = 824;
        int extended = 824;
        /// <summary>
        /// With 256, the input level named in the note below works out to 256 / 256 * 32768 =
        /// 32768.
        /// </summary>
        int overloadLimit = 256;

        // For the overload cutoff to work correctly, input level should be floor(overloadLimit / 256 * 32768).

        short[,] underRangeLimits = new short[,] { { -9750, -9880, -9470, -9890 }, // A
                                                   { -9750, -9880, -9310, -9890 } }; // B

        public int Length()
        {
            return micCorrections.Length;
        }

        /// <summary>
        /// Indices outside 0 to 15 throw.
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
