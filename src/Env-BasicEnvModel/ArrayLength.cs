namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Initial lengths of the reverberation time array output parameters; the arrays are sized
	/// again when data arrive.
	/// </summary>
	public enum ArrayLength
	{
		LengthReverberationDecay = 1
	}
}
