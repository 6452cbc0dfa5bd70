
/*
 * Holds fixed correction constants behind IMicCorrections, with a table served one entry at a time
 * by MicCorr and sized by Length, plus filter values and under-range limits read through
 * properties.
 */
namespace PRIROLOR.BasicEnv.Application {
    internal class MicCorr4197Uncompensated : IMicCorrections {
        public int Length() {
            return micCorrections.Length;
        }

        public uint MicCorr(int i) {
            return micCorrections[i];
        }

        private uint[] micCorrections = {
            0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000,
            0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000
        };

        private int normal = 1647;
        private int extended = 1647;

        /// <summary>
        /// The first index picks one of two rows and the second one of four columns; the rows
        /// differ only in the third column, -9470 against -9320.
        /// </summary>
        private short[,] underRangeLimits = { { -9750, -9890, -9470, -9890 }, { -9750, -9890, -9320, -9890 } };

        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }
}
