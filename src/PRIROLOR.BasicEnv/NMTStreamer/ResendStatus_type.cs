/*
 * Resend states: 0 means still running and 1 means completed, while each value from 2 to 7 names
 * another outcome.
 */
namespace NMTStreamer
{
    public enum ResendStatus_type
    {
        Running = 0,
        Completed = 1,
        Disconnected = 2,
        CommitFailure = 3,
        Timeout = 4,
        Shutdown = 5,
        Failed = 6,
        SetupChange = 7,
    }
}
