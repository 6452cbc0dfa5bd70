/*
 * Result of queueing a file send: 0 means Success, and each value from 1 to 3 names another
 * outcome.
 */
namespace NMTStreamer
{
    public enum SendFileQueueResult_type
    {
        Success = 0,
        NotConnected = 1,
        QueueLimit = 2,
        Error = 3,
    }
}
