namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Status bits of an NMT project as the NMT status panel reads them: no bit set is OK, a
	/// warning bit or an error bit (the streamer is not running).
	/// </summary>
	[System.Flags]
	internal enum MeasurementFlags : uint
	{
		OK = 0x00,
		Warning = 0x01,
		Error = 0x02,
	}
}
