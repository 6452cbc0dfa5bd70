namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataJobEventType
	{
		/// <summary>
		/// Job events. Both plain and Directly versions of the delete events exist; they are
		/// separate values.
		/// </summary>
		Created,
		Renamed,
		JobDeleted,
		ProjectDeleted,
		ProjectAdded,
		AnnotationDeleted,
        JobDirectlyDeleted,
		ProjectDirectlyDeleted,
		AnnotationDirectlyDeleted,
        AnnotationAdded,
        JobAdded
	}
}
