/*
 * Six weighting pairs numbered 0 to 5, with NoOfBroadBandFreqWeights = 6 as their count.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum BroadBandFreqWeight
    {
        AZ = 0,
        AC = 1,
        CZ = 2,
        BZ = 3,
        BC = 4,
        ZZ = 5,
        NoOfBroadBandFreqWeights = 6
    }
}


/* end of file */
