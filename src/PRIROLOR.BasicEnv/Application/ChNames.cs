namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Slots of DualBarGraphController's parameter list: the two channel values, their cursor
	/// values, then the scaling and transducer parameters of both channels. Twelve slots.
	/// </summary>
	internal enum ChNames
	{
		Ch1 = 0,
		Ch2,
		Ch1Cursor,
		Ch2Cursor,
		FullScale,
		MicType,
		NbOfDecimals,
		PhysicalUnit,
		Family,
		ChannelMicType,
		ChannelFamily,
		ChannelUsed,
	}
}
