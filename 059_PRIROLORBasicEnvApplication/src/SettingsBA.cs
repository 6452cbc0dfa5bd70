using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the building-acoustics front end, which measures as the reverberation-time one.
	/// </summary>
	public class SettingsBA : SettingsRT
	{
		private SimulationTypeBA simulationTypeBA;
		private bool leq1Sec;

		/// <summary>
		/// The level or decay the measurement expects (L1, L2, B2, T2 ...).
		/// </summary>
		public SimulationTypeBA SimulationTypeBA
		{
			get { return simulationTypeBA; }
			set { simulationTypeBA = value; }
		}

		public bool Leq1Sec
		{
			get { return leq1Sec; }
			set { leq1Sec = value; }
		}
	}
}
