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
		/// On the simulator the loaded program replays the decay of the current simulation type;
		/// building acoustics (SettingsBA) keeps replaying the program's own level recording.
		/// </summary>
		public override DSPCpbBandwidth DSPProgram
		{
			get { return base.DSPProgram; }
			set
			{
				base.DSPProgram = value;
				if (!(this is SettingsBA))
					SimulationTypeRT = simulationTypeRT;
			}
		}

		/// <summary>
		/// The decay the measurement expects (impulse or interrupted noise). Only the simulator has
		/// a decay recording of the program, which it replays instead of the program's own.
		/// </summary>
		public SimulationTypeRT SimulationTypeRT
		{
			get { return simulationTypeRT; }
			set
			{
				simulationTypeRT = value;
				if (SetupInterface.Simulator() && ProgramName(dspProgram) != null)
					SetupInterface.Load = dspProgramPath + @"BasicEnv\" + ProgramName(dspProgram) + value + ".BIN";
			}
		}
	}
}
