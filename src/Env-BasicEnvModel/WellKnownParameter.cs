namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Names of parameters the template models look up by name.
	/// </summary>
	internal static class WellKnownParameter
	{
		public const string FullScaleLevel = "FullScaleLevel";
		public const string SoundRecordingMode = "SoundRecordingMode";
		public const string CPBToneAssessmentStatus = "CPBToneAssessmentStatus";
	}
}
