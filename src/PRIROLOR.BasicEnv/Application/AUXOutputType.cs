/*
 * Two enums of numbered options for an AUX output setting. The four values 0 to 3 of the obsolete
 * enum match the first four of AUXOutputType, so casting an int between the two keeps those
 * meanings; values 4 to 15 exist only in AUXOutputType.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Type
    /// </summary>
    public enum AUXOutputObsoleteType
    {
        Off = 0,
        InputAWeighted = 1,
        InputCWeighted = 2,
        InputZWeighted = 3 
    }

    /// <summary>
    /// Type
    /// </summary>
    public enum AUXOutputType
    {
        Off = 0,
        InputAWeighted = 1,
        InputCWeighted = 2,
        InputZWeighted = 3,
        LAF = 4,
        DCVoltage = 5,
        InputBWeighted = 6,
        LBF = 7,
        Generator = 8,
        Input = 9,
        ToleranceCheck = 10,
        LatchedToleranceCheck = 11,
        OffTrafficNoise = 12,
        IntensityAWeighted = 13,
        IntensityCWeighted = 14,
        IntensityZWeighted = 15,
    }
}
