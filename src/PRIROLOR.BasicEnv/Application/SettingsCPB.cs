using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the CPB front ends: the band layout of the loaded DSP program, announced to the
	/// front end whenever another program is loaded.
	/// </summary>
	public class SettingsCPB : FrontendSettings
	{
		public int FirstBandIndex { get { return firstBandIndex; } }
		public int NoOfBands { get { return noOfBands; } }
		public int Bandwidth { get { return bandwidth; } }
		public int OctaveBase { get { return octaveBase; } }

		/// <summary>
		/// The announcement runs under the front end's lock, which its listeners expect.
		/// </summary>
		public override DSPCpbBandwidth DSPProgram
		{
			get { return base.DSPProgram; }
			set
			{
				base.DSPProgram = value;
				FrontendCPB frontend = Frontend as FrontendCPB;
				if (frontend != null)
				{
					lock (frontend)
					{
						frontend.OnCPBBandsChanged(firstBandIndex, noOfBands, bandwidth, octaveBase);
					}
				}
			}
		}
	}
}
