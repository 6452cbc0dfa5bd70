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
			set
			{
				// The decays replay the program's decay recording, the levels its own recording.
				bool decay = simulationTypeBA == SimulationTypeBA.T2Impulse || simulationTypeBA == SimulationTypeBA.T2InterruptedNoise;
				simulationTypeBA = value;
				if (value == SimulationTypeBA.T2Impulse || value == SimulationTypeBA.T2InterruptedNoise)
					SimulationTypeRT = value == SimulationTypeBA.T2Impulse ? SimulationTypeRT.T2Impulse : SimulationTypeRT.T2InterruptedNoise;
				else if (decay && SetupInterface.Simulator() && ProgramName(dspProgram) != null)
					SetupInterface.Load = dspProgramPath + @"BasicEnv\" + ProgramName(dspProgram) + ".BIN";
			}
		}

		public bool Leq1Sec
		{
			get { return leq1Sec; }
			set { leq1Sec = value; }
		}
	}
}
