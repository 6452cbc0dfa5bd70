/*
 * Implicit values White = 0 and Pink = 1; the default is White.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum NoiseGeneratorType
    {
        White,
        Pink
    }
}
