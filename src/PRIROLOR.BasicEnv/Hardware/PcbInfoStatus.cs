using System;

namespace PRIROLOR.BasicEnv.Hardware
{
	/// <summary>
	/// Result of reading a board record. OK means no error; the other values are bits that
	/// can be combined, e.g. uLanReadError | I2CReadError when both copies failed.
	/// </summary>
	[Flags]
	public enum PcbInfoStatus
	{
		OK = 0,
		Mismatch = 1,
		uLanReadError = 2,
		I2CReadError = 4
	}
}
