using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the sound-intensity front end: the band layout of the loaded DSP program and
	/// the dB correction of the mean pressure.
	/// </summary>
	public class SettingsSI : FrontendSettings
	{
		private double acousticPhaseCorrectionLF, acousticPhaseCorrectionHF, spacer, temperature, pressure;
		private SimulationTypeSI simulationTypeSI;
		private short zeroVoltagedBValue;

		public int FirstBandIndex { get { return firstBandIndex; } }
		public int NoOfBands { get { return noOfBands; } }
		public int Bandwidth { get { return bandwidth; } }
		public int OctaveBase { get { return octaveBase; } }

		public int NoOfBandsToReceive
		{
			get { return bandwidth == 3 ? noOfBands + 3 : noOfBands + 1; }
		}

		/// <summary>
		/// The sound intensity programs (of the SI licence, BZ7233): 27 third octaves from 25 Hz or 9
		/// octaves from 31.5 Hz, the bands of the SI frequency lists and A-weighting tables.
		/// </summary>
		protected override string ProgramName(DSPCpbBandwidth program)
		{
			return program == DSPCpbBandwidth.Octaves ? "BZ72331" : "BZ72333";
		}

		/// <summary>
		/// The band layout of another program is announced to the front end under its lock, as
		/// FrontendSI.Initialize does.
		/// </summary>
		public override DSPCpbBandwidth DSPProgram
		{
			get { return base.DSPProgram; }
			set
			{
				base.DSPProgram = value;
				FrontendSI frontend = Frontend as FrontendSI;
				if (frontend != null)
				{
					lock (frontend)
					{
						frontend.OnCPBBandsChanged(firstBandIndex, noOfBands, bandwidth, octaveBase, NoOfBandsToReceive);
					}
				}
			}
		}

		public double AcousticPhaseCorrectionLF
		{
			get { return acousticPhaseCorrectionLF; }
			set { acousticPhaseCorrectionLF = value; }
		}

		public double AcousticPhaseCorrectionHF
		{
			get { return acousticPhaseCorrectionHF; }
			set { acousticPhaseCorrectionHF = value; }
		}

		/// <summary>
		/// The phase mismatch of the two input channels, as the front end reports it.
		/// </summary>
		public double ElectricPhaseCorrection
		{
			get { return SetupInterface.PhaseCorrection; }
		}

		/// <summary>
		/// The spacer between the probe's microphones in metres.
		/// </summary>
		public double Spacer
		{
			get { return spacer; }
			set { spacer = value; }
		}

		public double Temperature
		{
			get { return temperature; }
			set { temperature = value; }
		}

		public double Pressure
		{
			get { return pressure; }
			set { pressure = value; }
		}

		public SimulationTypeSI SimulationTypeSI
		{
			get { return simulationTypeSI; }
			set { simulationTypeSI = value; }
		}

		public short ZeroVoltagedBValue
		{
			get { return zeroVoltagedBValue; }
			set { zeroVoltagedBValue = value; }
		}

		/// <summary>
		/// In pressure mode both channels carry the mean of the two microphones, so both get the
		/// mean of the two channel corrections.
		/// </summary>
		public void SetMeanPressuredBCorrection()
		{
			int dBCorrection1, dBCorrection2;
			SetupInterface.GetdBCorrection(TChannels.Ch1, out dBCorrection1);
			SetupInterface.GetdBCorrection(TChannels.Ch2, out dBCorrection2);
			short mean = (short)((dBCorrection1 + dBCorrection2) / 2);
			Frontend.SetDBCorrection(TChannels.Ch1, mean);
			Frontend.SetDBCorrection(TChannels.Ch2, mean);
		}
	}
}
