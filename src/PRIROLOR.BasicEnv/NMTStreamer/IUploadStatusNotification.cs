namespace NMTStreamer
{
    /// <summary>
    /// Methods to notify client of update state changes
    /// </summary>
    public interface IUploadStatusNotification
    {
        /// <summary>
        /// Takes no arguments, so a handler must query current state itself after each change.
        /// </summary>
        void OnChange();
    }

}
