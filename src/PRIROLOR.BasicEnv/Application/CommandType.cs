/*
 * Command codes 0 to 12. None is 5, not 0, so a default-initialized CommandType field or array
 * element holds Start.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum CommandType
    {
        Start = 0,
        Stop = 1,
        Continue = 2,
        Reset = 3,
        BackErase = 4,
        None = 5,
        ResetLogging = 6,
        Compute = 7,
        AxisDescriptor = 8,
        ResetPeriodReport = 9,
        ResetTotalPeriod = 10,
        ResetTotalPeriodEarlyWarning = 11,
        BufferOverrun = 12
    }
}


/* end of file */
