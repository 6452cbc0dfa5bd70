/*
 * Callback signature whose only argument is a PauseResumeErrorCode, and which returns nothing.
 */
namespace NMTStreamer
{
    public delegate void OnPauseResumeDiskCompleteDelegate(PauseResumeErrorCode errorCode);
}
