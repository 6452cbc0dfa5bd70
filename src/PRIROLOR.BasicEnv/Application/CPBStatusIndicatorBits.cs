namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Bits of the output value CPBStatusIndication that the status panel reads for the CPB tone
	/// smiley. The bits are listed in the order the status panel tests them.
	/// </summary>
	internal static class CPBStatusIndicatorBits
	{
		public const int SOUND = 0x01;
		public const int LOW = 0x02;
		public const int HIGH = 0x04;
		public const int OVERLOAD = 0x08;
		public const int DCC_LOW = 0x10;
		public const int DCC_ADC_OVERLOAD = 0x20;
	}
}
