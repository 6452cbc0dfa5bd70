namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Lengths of the measurement data arrays of the reverberation time template.
	/// </summary>
	public static class MeasurementDataLengths
	{
		/// <summary>
		/// Number of values in a CPB spectrum output parameter.
		/// </summary>
		public const int CPBSpectrumLength = 36;
	}
}
