namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataCalibrationHistoryEventType
	{
        /// <summary>
        /// The only calibration history event is a deleted calibration.
        /// </summary>
        CalibrationDeleted
	}
}
