namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataMetaDataEventType
	{
		/// <summary>
		/// Events raised when metadata is removed, saved, changed, or when a metadata check box
		/// changes.
		/// </summary>
		MetaDataRemoved,
        MetaDataSaved,
        MetaDataChanged,
	    MetaDataCheckBox
    }
}
