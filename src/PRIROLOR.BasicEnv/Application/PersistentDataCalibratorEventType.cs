namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataCalibratorEventType
	{
        /// <summary>
        /// The only calibrator event is a change.
        /// </summary>
        Changed
	}
}
