namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Format in which data values are presented.
	/// </summary>
	public enum DataFormat : int
	{
		/// <summary>
		/// Numeric values are fixed; the enum is int-backed.
		/// </summary>
		Absolute = 0,
		dB = 1,
		Logarithmic = 2,
	}
}
