/*
 * Implicit values run from 0 (Max140dB) to 9 (Max50dB), so the default is Max140dB.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum MaxRecordingLevel
    {
        Max140dB,
        Max130dB,
        Max120dB,
        Max110dB,
        Max100dB,
        Max90dB,
        Max80dB,
        Max70dB,
        Max60dB,
        Max50dB
    }
}
