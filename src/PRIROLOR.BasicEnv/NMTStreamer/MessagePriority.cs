/*
 * Four priority levels, where a lower numeric value means a higher priority: Max is 0 and Low is
 * 3.
 */
namespace NMTStreamer
{
    public enum MessagePriority
    {
        Max = 0,
        High = 1,
        Normal = 2,
        Low = 3,
    }
}
