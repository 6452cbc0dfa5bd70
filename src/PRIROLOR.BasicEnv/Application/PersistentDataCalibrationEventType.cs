/*
 * Kinds of calibration event: a calibration was created or changed.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PersistentDataCalibrationEventType
    {
        Created,
        Changed
    }
}
