namespace NMTStreamer
{
	// These interfaces work together to create a decoupled architecture wire
	// format.

	public interface IStreamerMessageQueue
	{
		void Enqueue(StreamerMessage sm);
		StreamerMessage Dequeue();
		void Clear();
		int Count { get; }
	}

}
