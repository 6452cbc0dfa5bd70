/*
 * Result codes for pause and resume operations: 0 means Success, and each value from 1 to 5 names
 * a distinct error.
 */
namespace NMTStreamer
{
    public enum PauseResumeErrorCode
    {
        Success = 0,
        ErrorIncorrectDisk = 1,
        ErrorSetupMissing = 2,
        ErrorDatastoreMissing = 3,
        ErrorFatal = 4,
        ErrorAutoConnectOn = 5,
    }
}
