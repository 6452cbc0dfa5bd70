namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// The boards whose identification records can be read. Pda to Tender index the board table
	/// of PcbInfoCollection (0..4); the Copy values name the second (I2C) copy of a record, which
	/// PcbInfo2271 compares with the first.
	/// </summary>
	public enum Pcb
	{
		Pda = 0,
		Frontend = 1,
		Display = 2,
		CameraMic = 3,
		Tender = 4,
		FrontendCopy = 5,
		DisplayCopy = 6,
		CameraMicCopy = 7
	}
}
