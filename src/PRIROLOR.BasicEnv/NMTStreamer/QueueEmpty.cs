/*
 * Callback signature with no parameters and no return value, so it passes no data.
 */
namespace NMTStreamer
{
    public delegate void QueueEmpty();
}
