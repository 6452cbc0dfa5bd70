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
		private short averagingType, triggerType, slope, preWeighting, noOfSpectraPerTrigger;
		private int noOfAverageSpectra;
		private bool tachoEnableDisable, tachoPullUp;
		private float externalTriggerLevel, hysterisis;
		/// <summary>
		/// PreWeighting's values, A B C Z, as weightings.
		/// </summary>
		private static readonly FreqWeight[] preWeightings = { FreqWeight.A, FreqWeight.B, FreqWeight.C, FreqWeight.Z };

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

		/// <summary>
		/// 1 (exponential) sets the exponential-averaging bit, 0 (linear) clears it.
		/// </summary>
		public short AveragingType
		{
			get { return averagingType; }
			set
			{
				averagingType = value;
				SetFFTModeBit("ConFFTExp", value == 1);
			}
		}

		public int NoOfAverageSpectra
		{
			get { return noOfAverageSpectra; }
			set { noOfAverageSpectra = value; }
		}

		public short NoOfSpectraPerTrigger
		{
			get { return noOfSpectraPerTrigger; }
			set { noOfSpectraPerTrigger = value; }
		}

		/// <summary>
		/// The weighting (0 A, 1 B, 2 C, 3 Z) of the FFT's input nodes.
		/// </summary>
		public short PreWeighting
		{
			get { return preWeighting; }
			set
			{
				preWeighting = value;
				SetupInterface.SetDspSwi("Swi_FFTInH", FilterNode(preWeightings[value], "L"));
				SetupInterface.SetDspSwi("Swi_FFTInL", FilterNode(preWeightings[value], "R"));
			}
		}

		/// <summary>
		/// 1 (external) sets the external-trigger bit, 0 (internal) clears it.
		/// </summary>
		public short TriggerType
		{
			get { return triggerType; }
			set
			{
				triggerType = value;
				SetFFTModeBit("ConFFTTrExt", value == 1);
			}
		}

		/// <summary>
		/// 1 (negative) triggers on the falling edge of the tacho.
		/// </summary>
		public short Slope
		{
			get { return slope; }
			set
			{
				slope = value;
				SetFFTModeBit("ConMTrTacNeg", value == 1);
			}
		}

		/// <summary>
		/// The tacho input's flags are inverted: EOff enables. The wrapper takes the trigger
		/// level and hysteresis only while the tacho is enabled, so enabling writes the kept ones.
		/// </summary>
		public bool TachoEnableDisable
		{
			get { return tachoEnableDisable; }
			set
			{
				tachoEnableDisable = value;
				SetupInterface.TachoEnable = value ? TOnOff.EOff : TOnOff.EOn;
				if (value)
				{
					SetupInterface.TachoHysteresis = hysterisis;
					SetupInterface.TachoTrigLevel = externalTriggerLevel;
				}
			}
		}

		public bool TachoPullUp
		{
			get { return tachoPullUp; }
			set
			{
				tachoPullUp = value;
				SetupInterface.TachoPullUp = value ? TOnOff.EOff : TOnOff.EOn;
			}
		}

		public float ExternalTriggerLevel
		{
			get { return externalTriggerLevel; }
			set
			{
				externalTriggerLevel = value;
				if (SetupInterface.TachoEnable == TOnOff.EOff)
					SetupInterface.TachoTrigLevel = value;
			}
		}

		public float Hysterisis
		{
			get { return hysterisis; }
			set
			{
				hysterisis = value;
				if (SetupInterface.TachoEnable == TOnOff.EOff)
					SetupInterface.TachoHysteresis = value;
			}
		}
	}
}
