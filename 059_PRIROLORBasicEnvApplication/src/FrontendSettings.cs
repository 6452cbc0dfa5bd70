using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The setup side of a front end: loads the DSP program and writes the weightings, input and
	/// recording settings to the DSP through SetupInterface, mirroring the weightings to the
	/// splitter. Frontend, Splitter and SetupInterface are set by the front end's constructor
	/// before InitSetup.
	/// </summary>
	public class FrontendSettings : IDisposable
	{
		public enum SoundRecording
		{
			Off,
			On
		}

		private FrontendBase frontend;
		private SplitterBase splitter;
		private IFrontendWrapper setupInterface;
		private bool disposed;
		private bool initialize = true;

		/// <summary>
		/// Ends in a separator, so program file names are appended directly.
		/// </summary>
		protected string dspProgramPath;
		protected SlmGeneration slmGeneration;
		protected DSPCpbBandwidth dspProgram;
		private bool dspProgramLoaded;
		protected int firstBandIndex, noOfBands, bandwidth, octaveBase;

		private bool stacked;
		private TChannels stackChannel = TChannels.Ch1;
		private BroadBandFreqWeight broadBandFreqWeight;
		private FreqWeight[] cpbFreqWeight = { FreqWeight.Z, FreqWeight.Z };
		private FreqWeight peakFreqWeight;
		/// <summary>
		/// Per channel, indexed by (int)TChannels.
		/// </summary>
		private FamilyEnum[] transducerFamily = new FamilyEnum[2];
		private TInputSignal[] inputSignal = new TInputSignal[2];
		private InputEnum[] input = new InputEnum[2];
		private MicrophoneType[] microphoneType = new MicrophoneType[2];
		private SoundField[] soundField = new SoundField[2];
		private WindScreenCorrection[] windScreenCorrection = new WindScreenCorrection[2];
		private THpfFrequency[] highPassFilter = new THpfFrequency[2];
		private MaxRecordingLevel[] maxRecordingLevel = new MaxRecordingLevel[2];
		private StatisticsBase statisticsBase;
		private SoundRecording soundEnable;
		private bool soundRecordingAGC;
		private FreqWeight soundRecordingFreqWeight;
		private bool matronLed;

		/// <summary>
		/// Recording gain per MaxRecordingLevel, 256 being unity: each 10 dB lower multiplies it
		/// by 10^(10/20). Max100dB and above take the left (high) filter node, the rest the right.
		/// </summary>
		private static readonly int[] soundRecordingGains = { 256, 810, 2560, 8095, 25600, 640, 2024, 6401, 20241, 64009 };

		public FrontendSettings()
		{
			slmGeneration = SystemInfoFactory.CreateSystemInfo().SlmGeneration;
		}

		internal FrontendBase Frontend
		{
			get { return frontend; }
			set { frontend = value; }
		}

		internal SplitterBase Splitter
		{
			get { return splitter; }
			set { splitter = value; }
		}

		internal IFrontendWrapper SetupInterface
		{
			get { return setupInterface; }
			set { setupInterface = value; }
		}

		public virtual void Initialize()
		{
			if (!initialize)
				return;
			initialize = false;
		}

		/// <summary>
		/// Opens the DSP of the wrapper; the programs are read from the Dsp folder of the
		/// application.
		/// </summary>
		public virtual void InitSetup()
		{
			dspProgramPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, @"Dsp\");
			setupInterface.InitSetup(dspProgramPath);
		}

		/// <summary>
		/// Loads the program of the chosen band layout and reads its band constants. Assigning the
		/// loaded program again does nothing. The settings are carried across the load. FFTAnalyzer
		/// names no program file here, so the wrapper keeps the program it has.
		/// </summary>
		public virtual DSPCpbBandwidth DSPProgram
		{
			get { return dspProgram; }
			set
			{
				if (dspProgramLoaded && dspProgram == value)
					return;
				dspProgram = value;
				dspProgramLoaded = true;
				setupInterface.StoreSettings();
				switch (dspProgram)
				{
					case DSPCpbBandwidth.Octaves:
						setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72221.BIN";
						break;
					case DSPCpbBandwidth.ExtendedLowOctaves:
						setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72222.BIN";
						break;
					case DSPCpbBandwidth.ThirdOctaves:
						setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72223.BIN";
						break;
					case DSPCpbBandwidth.ExtendedLowThirdOctaves:
						setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72224.BIN";
						break;
				}
				setupInterface.GetDspCon("ConOktFirstIdx", out firstBandIndex);
				setupInterface.GetDspCon("ConOktNIdx", out noOfBands);
				setupInterface.GetDspCon("ConOktBW", out bandwidth);
				setupInterface.GetDspCon("ConOktBase", out octaveBase);
				setupInterface.RecallSettings();
			}
		}

		/// <summary>
		/// Stacked runs both channels' converters on the stack channel for a wider range.
		/// </summary>
		public virtual bool Stacked
		{
			get { return stacked; }
			set
			{
				stacked = value;
				if (stacked)
					setupInterface.Stack(stackChannel);
				else
					setupInterface.UnStack();
				UpdateDBCorrection();
			}
		}

		/// <summary>
		/// The channel whose input the stacked converters measure.
		/// </summary>
		public virtual TChannels StackChannel
		{
			get { return stackChannel; }
			set
			{
				stackChannel = value;
				if (stacked)
				{
					setupInterface.Stack(stackChannel);
					UpdateDBCorrection();
				}
			}
		}

		/// <summary>
		/// Full scale of a channel's input in dB.
		/// </summary>
		public virtual float GetFullScaleLevel(TChannels ch)
		{
			int value;
			setupInterface.GetFullScale(ch, out value);
			return (float)value / 100;
		}

		/// <summary>
		/// Highest level a channel's input reads in dB.
		/// </summary>
		public virtual float GetMaxInputLevel(TChannels ch)
		{
			int value;
			setupInterface.GetFSReadOut(ch, out value);
			return (float)value / 100;
		}

		/// <summary>
		/// The transducer's sensitivity as dB re 1 V, sent in hundredths; the dB corrections
		/// follow.
		/// </summary>
		public virtual void SetSensitivity(TChannels ch, float value)
		{
			setupInterface.SetCalibrationRelTodBV(ch, (int)(value * 100));
			UpdateDBCorrection();
		}

		/// <summary>
		/// Calibrates the input and takes the new dB corrections into the front end.
		/// </summary>
		public virtual void DoInternalCalibration()
		{
			setupInterface.DoInternalCalibration();
			UpdateDBCorrection();
		}

		/// <summary>
		/// The DSP sends levels relative to its full scale; the front end adds this correction of
		/// each channel to every level it stores.
		/// </summary>
		protected void UpdateDBCorrection()
		{
			int value;
			for (TChannels ch = TChannels.Ch1; ch < TChannels.NoOfChannels; ch++)
			{
				setupInterface.GetdBCorrection(ch, out value);
				frontend.SetDBCorrection(ch, (short)value);
			}
		}

		/// <summary>
		/// Detector 1 of each channel takes the first weighting of the pair and detector 2 the
		/// second. The splitter is given the same pair.
		/// </summary>
		public virtual BroadBandFreqWeight BroadBandFreqWeight
		{
			get { return broadBandFreqWeight; }
			set
			{
				FreqWeight fw1 = FreqWeight.A, fw2 = FreqWeight.C;
				switch (value)
				{
					case BroadBandFreqWeight.AZ: fw1 = FreqWeight.A; fw2 = FreqWeight.Z; break;
					case BroadBandFreqWeight.AC: fw1 = FreqWeight.A; fw2 = FreqWeight.C; break;
					case BroadBandFreqWeight.CZ: fw1 = FreqWeight.C; fw2 = FreqWeight.Z; break;
					case BroadBandFreqWeight.BZ: fw1 = FreqWeight.B; fw2 = FreqWeight.Z; break;
					case BroadBandFreqWeight.BC: fw1 = FreqWeight.B; fw2 = FreqWeight.C; break;
					case BroadBandFreqWeight.ZZ: fw1 = FreqWeight.Z; fw2 = FreqWeight.Z; break;
				}
				setupInterface.SetDspSwi("Swi_DetL1", FilterNode(fw1, "L"));
				setupInterface.SetDspSwi("Swi_DetL2", FilterNode(fw2, "L"));
				setupInterface.SetDspSwi("Swi_DetR1", FilterNode(fw1, "R"));
				setupInterface.SetDspSwi("Swi_DetR2", FilterNode(fw2, "R"));
				splitter.FreqWeightL1 = fw1;
				splitter.FreqWeightL2 = fw2;
				splitter.FreqWeightR1 = fw1;
				splitter.FreqWeightR2 = fw2;
				broadBandFreqWeight = value;
			}
		}

		/// <summary>
		/// The DSP's filter node of a weighting on one side ("L" or "R"); B shares the A nodes and
		/// Z is the linear node.
		/// </summary>
		protected static string FilterNode(FreqWeight fw, string side)
		{
			switch (fw)
			{
				case FreqWeight.A:
				case FreqWeight.B:
					return "NodFilA" + side;
				case FreqWeight.C:
					return "NodFilC" + side;
				default:
					return "NodFilL" + side;
			}
		}

		public virtual FreqWeight CpbFreqWeight
		{
			get { return cpbFreqWeight[(int)TChannels.Ch1]; }
			set
			{
				SetCpbFreqWeight(TChannels.Ch1, value);
				SetCpbFreqWeight(TChannels.Ch2, value);
			}
		}

		public virtual FreqWeight GetCpbFreqWeight(TChannels ch)
		{
			return cpbFreqWeight[(int)ch];
		}

		public virtual void SetCpbFreqWeight(TChannels ch, FreqWeight value)
		{
			cpbFreqWeight[(int)ch] = value;
			if (ch == TChannels.Ch1)
			{
				setupInterface.SetDspSwi("Swi_BPFL", FilterNode(value, "L"));
				splitter.CPBFreqWeightL = value;
			}
			else
			{
				setupInterface.SetDspSwi("Swi_BPFR", FilterNode(value, "R"));
				splitter.CPBFreqWeightR = value;
			}
		}

		public virtual FreqWeight PeakFreqWeight
		{
			get { return peakFreqWeight; }
			set
			{
				setupInterface.SetDspSwi("Swi_DetPL", FilterNode(value, "L"));
				setupInterface.SetDspSwi("Swi_DetPR", FilterNode(value, "R"));
				splitter.PeakFreqWeightL = value;
				splitter.PeakFreqWeightR = value;
				peakFreqWeight = value;
			}
		}

		public virtual FamilyEnum TransducerFamily
		{
			get { return transducerFamily[(int)TChannels.Ch1]; }
			set
			{
				SetTransducerFamily(TChannels.Ch1, value);
				SetTransducerFamily(TChannels.Ch2, value);
			}
		}

		public virtual FamilyEnum GetTransducerFamily(TChannels ch)
		{
			return transducerFamily[(int)ch];
		}

		public virtual void SetTransducerFamily(TChannels ch, FamilyEnum family)
		{
			transducerFamily[(int)ch] = family;
		}

		/// <summary>
		/// Selects the input signal of both channels and remembers the socket.
		/// </summary>
		public virtual void SetInput(TInputSignal signal, InputEnum input)
		{
			SetInput(TChannels.Ch1, signal, input);
			SetInput(TChannels.Ch2, signal, input);
		}

		public virtual void SetInput(TChannels ch, TInputSignal signal, InputEnum input)
		{
			inputSignal[(int)ch] = signal;
			this.input[(int)ch] = input;
			// While stacked, the other channel's input stays grounded by Stack.
			if (!stacked || ch == stackChannel)
				setupInterface.SetInput(ch, signal);
		}

		public virtual void GetInput(TChannels ch, out TInputSignal signal, out InputEnum input)
		{
			signal = inputSignal[(int)ch];
			input = this.input[(int)ch];
		}

		/// <summary>
		/// The hardware flag is inverted: EOn means 0 V polarisation and EOff 200 V.
		/// </summary>
		public virtual PolVolt PolVoltage
		{
			get { return setupInterface.PolVolt == TOnOff.EOn ? PolVolt.V0 : PolVolt.V200; }
			set { setupInterface.PolVolt = value == PolVolt.V0 ? TOnOff.EOn : TOnOff.EOff; }
		}

		public virtual MicrophoneType MicrophoneType
		{
			get { return microphoneType[(int)TChannels.Ch1]; }
			set
			{
				SetMicrophoneType(TChannels.Ch1, value);
				SetMicrophoneType(TChannels.Ch2, value);
			}
		}

		public virtual MicrophoneType GetMicrophoneType(TChannels ch)
		{
			return microphoneType[(int)ch];
		}

		public virtual void SetMicrophoneType(TChannels ch, MicrophoneType value)
		{
			microphoneType[(int)ch] = value;
		}

		public virtual SoundField SoundField
		{
			get { return soundField[(int)TChannels.Ch1]; }
			set
			{
				SetSoundField(TChannels.Ch1, value);
				SetSoundField(TChannels.Ch2, value);
			}
		}

		public virtual SoundField GetSoundField(TChannels ch)
		{
			return soundField[(int)ch];
		}

		public virtual void SetSoundField(TChannels ch, SoundField value)
		{
			soundField[(int)ch] = value;
		}

		public virtual WindScreenCorrection WindScreenCorrection
		{
			get { return windScreenCorrection[(int)TChannels.Ch1]; }
			set
			{
				SetWindScreenCorrection(TChannels.Ch1, value);
				SetWindScreenCorrection(TChannels.Ch2, value);
			}
		}

		public virtual WindScreenCorrection GetWindScreenCorrection(TChannels ch)
		{
			return windScreenCorrection[(int)ch];
		}

		public virtual void SetWindScreenCorrection(TChannels ch, WindScreenCorrection value)
		{
			windScreenCorrection[(int)ch] = value;
		}

		/// <summary>
		/// True for a channel whose input reports a windscreen it recognises.
		/// </summary>
		public virtual void WindScreenDetecteds(out bool detected1, out bool detected2)
		{
			detected1 = setupInterface.GetWindScreen(TChannels.Ch1) > TWindScreen.Unknown;
			detected2 = setupInterface.GetWindScreen(TChannels.Ch2) > TWindScreen.Unknown;
		}

		public virtual THpfFrequency HighPassFilter
		{
			get { return highPassFilter[(int)TChannels.Ch1]; }
			set
			{
				SetHighPassFilter(TChannels.Ch1, value);
				SetHighPassFilter(TChannels.Ch2, value);
			}
		}

		public virtual THpfFrequency GetHighPassFilter(TChannels ch)
		{
			return highPassFilter[(int)ch];
		}

		public virtual void SetHighPassFilter(TChannels ch, THpfFrequency value)
		{
			highPassFilter[(int)ch] = value;
			setupInterface.SetHpf(ch, value);
		}

		public virtual StatisticsBase StatisticsBase
		{
			get { return statisticsBase; }
			set
			{
				statisticsBase = value;
				splitter.StatisticsBase = value;
			}
		}

		/// <summary>
		/// Read by the front end at the next start or pause, which set the sound bit.
		/// </summary>
		public virtual SoundRecording SoundEnable
		{
			get { return soundEnable; }
			set
			{
				soundEnable = value;
				setupInterface.Sound = value == SoundRecording.On ? TSound.Mono : TSound.Disabled;
			}
		}

		/// <summary>
		/// Without AGC the recording gain and filter node follow the level; with AGC only the
		/// level is stored. The recording is taken from the stack channel.
		/// </summary>
		public virtual MaxRecordingLevel MaxRecordingLevel
		{
			get { return GetMaxRecordingLevel(stackChannel); }
			set
			{
				SetMaxRecordingLevel(TChannels.Ch1, value);
				SetMaxRecordingLevel(TChannels.Ch2, value);
			}
		}

		public virtual MaxRecordingLevel GetMaxRecordingLevel(TChannels ch)
		{
			return maxRecordingLevel[(int)ch];
		}

		public virtual void SetMaxRecordingLevel(TChannels ch, MaxRecordingLevel value)
		{
			maxRecordingLevel[(int)ch] = value;
			if (!soundRecordingAGC && ch == stackChannel)
			{
				setupInterface.SetDspPar("Par_GaiSOR", soundRecordingGains[(int)value]);
				setupInterface.SetDspSwi("Swi_SndOR", FilterNode(soundRecordingFreqWeight, value <= MaxRecordingLevel.Max100dB ? "L" : "R"));
			}
		}

		/// <summary>
		/// AGC fixes the recording gain at 256 and routes the weighting's nodes through AGC1;
		/// turning it off applies MaxRecordingLevel again.
		/// </summary>
		public virtual bool SoundRecordingAGC
		{
			get { return soundRecordingAGC; }
			set
			{
				soundRecordingAGC = value;
				if (soundRecordingAGC)
				{
					setupInterface.SetDspPar("Par_GaiSOR", 256);
					setupInterface.SetDspSwi("Swi_AGC1H", FilterNode(soundRecordingFreqWeight, "L"));
					setupInterface.SetDspSwi("Swi_AGC1L", FilterNode(soundRecordingFreqWeight, "R"));
					setupInterface.SetDspSwi("Swi_SndOR", "NodAGC1");
				}
				else
					SetMaxRecordingLevel(stackChannel, GetMaxRecordingLevel(stackChannel));
			}
		}

		public virtual FreqWeight SoundRecordingFreqWeight
		{
			get { return soundRecordingFreqWeight; }
			set
			{
				soundRecordingFreqWeight = value;
				SoundRecordingAGC = soundRecordingAGC;
			}
		}

		public virtual TOnOff PresetTimeMode
		{
			get { return frontend.PresetTimeMode; }
			set { frontend.PresetTimeMode = value; }
		}

		public virtual int PresetTime
		{
			get { return frontend.PresetTime; }
			set { frontend.PresetTime = value; }
		}

		public virtual bool MatronSupported
		{
			get { return setupInterface.MatronSupported; }
		}

		/// <summary>
		/// The hardware flags of the Matron are inverted: EOff means enabled.
		/// </summary>
		public virtual bool MatronEnable
		{
			get { return setupInterface.MatronEnable == TOnOff.EOff; }
			set { setupInterface.MatronEnable = value ? TOnOff.EOff : TOnOff.EOn; }
		}

		public virtual bool MatronLed
		{
			get { return matronLed; }
			set
			{
				matronLed = value;
				setupInterface.MatronLed = value ? TOnOff.EOff : TOnOff.EOn;
			}
		}

		public virtual bool MatronSwitch
		{
			get { return setupInterface.MatronSwitch == TOnOff.EOff; }
			set { setupInterface.MatronSwitch = value ? TOnOff.EOff : TOnOff.EOn; }
		}

		#region IDisposable

		~FrontendSettings()
		{
			Dispose(false);
		}

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				disposed = true;
		}

		#endregion
	}
}
