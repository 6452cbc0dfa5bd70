namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// Hardware generation of the instrument, declared in hardware order so that generations
	/// can be compared (callers test e.g. generation &lt; G4 or (int)generation &gt;= 4).
	/// UnknownGeneration is below every real generation.
	/// </summary>
	public enum SlmGeneration
	{
		UnknownGeneration = -1,
		G0 = 0,
		G1 = 1,
		G2 = 2,
		G3 = 3,
		G4 = 4
	}
}
