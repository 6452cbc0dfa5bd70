using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Settings of the FFT front end: the FFT and window bits of Par_FFTMode, the measurement mode,
	/// the internal trigger level and the RPM written into sound files.
	/// </summary>
	public class SettingsFFT : FrontendSettings
	{
		private bool fftEnabled;
		private short windowType;
		private short measurementMode;
		private float internalTriggerLevel;
		private double rpm;

		/// <summary>
		/// Sets or clears one bit, read from the DSP constant of that name, in Par_FFTMode.
		/// </summary>
		private void SetFFTModeBit(string constName, bool on)
		{
			int bit, mode;
			SetupInterface.GetDspCon(constName, out bit);
			SetupInterface.GetDspPar("Par_FFTMode", out mode);
			SetupInterface.SetDspPar("Par_FFTMode", on ? mode | bit : mode & ~bit);
		}

		public bool FFTEnabled
		{
			get { return fftEnabled; }
			set
			{
				fftEnabled = value;
				SetFFTModeBit("ConFFTEa", value);
			}
		}

		/// <summary>
		/// 0 is the Hanning window, which the DSP applies when the window bit is set; any other
		/// value is rectangular.
		/// </summary>
		public short WindowType
		{
			get { return windowType; }
			set
			{
				windowType = value;
				SetFFTModeBit("ConFFTWinEa", value == 0);
			}
		}

		public short MeasurementMode
		{
			get { return measurementMode; }
			set { measurementMode = value; }
		}

		public float InternalTriggerLevel
		{
			get { return internalTriggerLevel; }
			set { SetLevel(value, true); }
		}

		/// <summary>
		/// Stores the internal trigger level in dB; with set, writes it to the DSP relative to the
		/// front end's dB correction of the stack channel.
		/// </summary>
		public void SetLevel(float level, bool set)
		{
			internalTriggerLevel = level;
			if (set)
				SetupInterface.SetDspParReal("Par_TrLev", level - Frontend.GetDBCorrection(StackChannel) / 100.0f);
		}

		public double RPM
		{
			get { return rpm; }
			set { rpm = value; }
		}
	}
}
