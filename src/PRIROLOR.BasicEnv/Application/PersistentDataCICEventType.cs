namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataCICEventType
	{
        /// <summary>
        /// Events raised for CIC data.
        /// </summary>
        Created,
        Changed
	}
}
