namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Describes how a led is flashed.
	/// </summary>
	internal struct FlashScheme
	{
		/// <summary>
		/// Plain struct, so copies are independent and unset fields default to false or zero.
		/// </summary>
		public bool on;
		public bool blink;
		public int timeOn;
		public int timeOff;
		public int metaOn;
		public int metaOff;
		public PRIROLOR.BasicEnv.Hardware.Led led;
	}
}
