
/*
 * Serves constant correction data through IMicCorrections: MicCorr reads a 16-entry table by
 * position, and properties expose two filter values and a two-row limits table.
 */
namespace PRIROLOR.BasicEnv.Application {
    internal class MicCorr4197WindscreenUncompensated : IMicCorrections {
        public int Length() {
            return micCorrections.Length;
        }

        public uint MicCorr(int i) {
            // Indexes from 0 to 15 are valid; any other throws IndexOutOfRangeException.
            return micCorrections[i];
        }

        private uint[] micCorrections = {
            0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000,
            0x00000000, 0x00000000, 0x00400000, 0x00000000, 0x00000000, 0x00000000, 0x00000000, 0x00400000
        };

        /// <summary>
        /// Both filter values are 1647, so HPFnormal and HPFextended return the same number here.
        /// </summary>
        private int normal = 1647;
        private int extended = 1647;

        private short[,] underRangeLimits = { { -9750, -9890, -9470, -9890 }, { -9750, -9890, -9320, -9890 } };

        public int HPFnormal { get { return normal; } }
        public int HPFextended { get { return extended; } }
        public short[,] UnderrangeLimits { get { return underRangeLimits; } }
    }
}
