namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataAnnotationEventType
	{
		/// <summary>
		/// Annotation events that raise a persistent data changed event.
		/// </summary>
		Created,
		Renamed,
        MoveTo
	}
}
