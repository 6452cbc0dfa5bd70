namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Indexes of the DSP's pre-time array Par_TiPre, one per timer, in the order of the Par_MeSET
	/// entries: the individual (CPB) timer, the 62.5 ms, the 500 ms and the 2000 ms timer.
	/// </summary>
	public enum TPreTimes
	{
		PreTimeIndividual = 0,
		PreTime62p5ms = 1,
		PreTime500ms = 2,
		PreTime2000ms = 3
	}
}
