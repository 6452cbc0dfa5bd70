namespace NMTStreamer
{
	interface ISendFile : System.IDisposable
	{
		// Add another file to the upload queue
		SendFileQueueResult_type Enqueue(SendFileJob Job, int QueueLimit);

		// Stop the upload thread. This method guarantees that the thread is
		// no longer executing after returning.
		void Pause();

		// Restart uploading thread.
		void Resume();

		bool IsPaused { get; }
	}
}
