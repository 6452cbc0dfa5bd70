namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Page shown at start.
	/// </summary>
	public enum StartPageEnum : int
	{
		/// <summary>
		/// Numeric values are explicit.
		/// </summary>
		MeasurementPage = 0,
		ViewerPage = 1,
		SetupPage = 2,
	}
}
