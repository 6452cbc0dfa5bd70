using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the reverberation-time front end: the band layout of the loaded DSP program.
	/// </summary>
	public class SettingsRT : FrontendSettings
	{
		private SimulationTypeRT simulationTypeRT;

		public int FirstBandIndex { get { return firstBandIndex; } }
		public int NoOfBands { get { return noOfBands; } }
		public int Bandwidth { get { return bandwidth; } }
		public int OctaveBase { get { return octaveBase; } }

		/// <summary>
		/// The DSP sends extra bands around the shown ones: 3 more with third octaves, 1 more with
		/// octaves.
		/// </summary>
		public int NoOfBandsToReceive
		{
			get { return bandwidth == 3 ? noOfBands + 3 : noOfBands + 1; }
		}

		/// <summary>
		/// The decay the measurement expects (impulse or interrupted noise).
		/// </summary>
		public SimulationTypeRT SimulationTypeRT
		{
			get { return simulationTypeRT; }
			set { simulationTypeRT = value; }
		}
	}
}
