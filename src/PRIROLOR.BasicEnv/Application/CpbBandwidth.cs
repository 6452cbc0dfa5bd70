/*
 * In CpbBandwidth, MaxNoOfBands (36) is a count placed beside ThirdOctaves = 0 and Octaves = 1;
 * DSPCpbBandwidth keeps those two codes and adds 2 to 4.
 */
namespace PRIROLOR.BasicEnv.Application
{ 
    public enum CpbBandwidth
    {
        MaxNoOfBands = 36,
        ThirdOctaves = 0,
        Octaves = 1
    }

    public enum DSPCpbBandwidth
    {
        ThirdOctaves = 0,
        Octaves = 1,
        ExtendedLowOctaves = 2,
        ExtendedLowThirdOctaves = 3,
        FFTAnalyzer = 4
    }
}


/* end of file */
