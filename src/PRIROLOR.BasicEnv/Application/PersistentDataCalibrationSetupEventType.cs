namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Enumerates all events that will cause the persistent data to raise a persistent data
	/// changed event.
	/// </summary>
	public enum PersistentDataCalibrationSetupEventType
	{
        /// <summary>
        /// Raised when the calibration setup selection changes.
        /// </summary>
        SelectionChanged
	}
}
