/*
 * Defines enums for service states, sound recording modes from Off through Continuous, and
 * recording quality for listening or analysis.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum NMTServiceStates
    {
        Init = 0,
        Pausing,
        Paused,
        DiskRemoved,
        Success,
        DismountFailed
    }

    public enum NMTSoundRecordingMode
    {
        Off = 0,
        EventReport,
        ShortReport,
        Continuous
    }

    public enum NMTSoundRecordingQuality
    {
        Listening,
        Analysis
    }
}
