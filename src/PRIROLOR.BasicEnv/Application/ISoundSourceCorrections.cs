/*
 * Indexed uint table, read as SoundSourceCorr(i) for i below Length(); internal by default.
 */
namespace PRIROLOR.BasicEnv.Application
{
    interface ISoundSourceCorrections
    {
        uint SoundSourceCorr(int i);
        int Length();
    }
}
