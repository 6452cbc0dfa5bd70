/*
 * Numbers accelerometer models 1 to 10 after Unknown = 0; NoOfAccelerometerTypes (11) is the count
 * of every member before it.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum AccelerometerType
    {
        Unknown = 0,
        A4397A = 1,
        A4513 = 2,
        A4513_001 = 3,
        A4513_002 = 4,
        A8324 = 5,
        A6233C_10 = 6,
        A4514 = 7,
        A4514_001 = 8,
        A4514_002 = 9,
        A8341 = 10,
        NoOfAccelerometerTypes = 11
    }
}


/* end of file */
