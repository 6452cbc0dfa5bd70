namespace NMTStreamer
{
	/// <summary>
	/// A platform interface that allows the caller to schedule work
	/// on a background thread.
	/// </summary>
	public interface IDatastore : System.IDisposable
	{
		/// <summary>
		/// Jobs run later on a background thread, not during Enqueue.
		/// </summary>
		void Enqueue(DatastoreJob job);
		void Pause();
		void Resume();
		bool IsPaused { get; }
		bool Working { get; }
		void RegisterDatasource(IDatasourceNotification ds);
		void UnregisterDatasource();
	}
}
