namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The AccCorrUnspecified class,
	/// is a concrete IMicCorrections.
	/// </summary>
	internal class AccCorrUnspecified : IMicCorrections
	{
		/// <summary>
		/// Sixteen factors, nonzero only at indices 0, 5, 10 and 15, the diagonal when read as a
		/// 4x4 row-major matrix. MicCorr throws for an index outside 0 to 15.
		/// </summary>
		uint[] micCorrections = new uint[]{0x400000,0x00,0x00,0x00,0x00,0x400000,0x00,0x00,0x00,0x00,0x400000,0x00,0x00,0x00,0x00,0x400000};
		private bool prIHFCalEnable = false;
		private int normal = 824;
		/// <summary>
		/// The extended time constant and the overload limit differ from MicCorrUnspecified, and
		/// the other values match it.
		/// </summary>
		private int extended = 110;
		private int overloadLimit = 5696082;
		
		/// <summary>
		/// Every limit is short.MinValue, so no dBx value can fall below one. The property hands
		/// out this array itself, so a caller's writes persist.
		/// </summary>
		private short[,] underRangeLimits = new short[,]{{-32768,-32768,-32768,-32768},{-32768,-32768,-32768,-32768}};


		/// <summary>
		/// The constructor of the AccCorrUnspecified class.
		/// </summary>
		public AccCorrUnspecified() : base()
		{
		}

		/// <summary>
		/// The method Length.
		/// </summary>
		/// <returns>The number of correction factors.</returns>
		public int Length() 
		{
			return micCorrections.Length;
		}

		/// <summary>
		/// The method MicCorr.
		/// </summary>
		/// <param name="i"></param>
		/// <returns>An integer element of the MicCorrections at index of i.</returns>
		public int MicCorr(int i) 
		{
			return (int)micCorrections[i];
		}

		/// <summary>
		/// The property PrIHFCalEnable.
		/// </summary>
		public bool PrIHFCalEnable 
		{
			// returns true if IHF A-weighted calibration should be presented in microphone unit [p/pa] rather than [V/pa],
			get 
			{
				return prIHFCalEnable;
			}
		}
		
		/// <summary>
		/// The property HPFnormal.
		/// </summary>
		public int HPFnormal 
		{
			// returns the time constant of the highpass filter factor in microphone normal mode.
			get 
			{
				return this.normal;
			}
		}

		/// <summary>
		/// The property HPFextended.
		/// </summary>
		public int HPFextended 
		{
			// returns the time constant of the highpass filter factor in microphone extended mode.
			get 
			{
				return this.extended;
			}
		}
		
		/// <summary>
		/// The property OverloadLimit.
		/// </summary>
		public int OverloadLimit 
		{
			// returns the Overload limit for this microphone
			get 
			{
				return this.overloadLimit;
			}
		}
		
		/// <summary>
		/// The property UnderrangeLimits.
		/// </summary>
		public short[,] UnderrangeLimits 
		{
			// returns the Underrange limit, as dBx for this microphone
			get 
			{
				return underRangeLimits;
			}
		}
	}
}
