/*
 * Contract whose Completed method takes a service point, message id and start time, and returns an
 * int.
 */
namespace NMTStreamer
{
    interface IUpdateCompleteNotification
    {
        int Completed(uint servicePoint, uint idMessage, long timeBegin);
    }
}
