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
		private bool calibrationSignal, testSignal, loopback, cic, cicGenerator, syncInfo, actuator;
		private double cicGeneratorAdjust;
		private AccelerometerType[] accelerometerType = new AccelerometerType[2];
		private bool outputBaselinesRead;
		private float auxOutputInitialGain1, auxOutputInitialGain2, auxOutputInitialOffset, headphoneOutputInitialGain2;
		private HeadphoneOutputType headphoneOutput;
		private bool headphoneAGC, generatorSignalInHeadphone;
		/// <summary>
		/// Kept 10 dB above the public HeadphoneOutputInputGain.
		/// </summary>
		private float headphoneOutputInputGain;
		private float headphoneOutputAnnotationGain;
		private int headphoneGeneratorOutputGain, headphoneGeneratorOutputDecay;
		private AUXOutputType auxOutput;
		private float auxOutputInputGain, auxDCOutputLevel;
		private float generatorAmplitude, generatorFrequency, toneGeneratorLevel;
		private bool noiseGeneratorOn, noiseGeneratorInternal;
		private NoiseGeneratorType noiseGeneratorType;
		private float noiseGeneratorLevel;
		private SoundSourceEqualizationType noiseGeneratorEqualization;
		private CpbBandwidth noiseGeneratorBandwidth;
		private short noiseGeneratorLowerIndex, noiseGeneratorHigherIndex;
		private int frequencySpan, numberOfLines, delay, holdOffTime;
		private float centerFrequency;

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
				if (ProgramName(dspProgram) != null)
					setupInterface.Load = dspProgramPath + @"BasicEnv\" + ProgramName(dspProgram) + ".BIN";
				setupInterface.GetDspCon("ConOktFirstIdx", out firstBandIndex);
				setupInterface.GetDspCon("ConOktNIdx", out noOfBands);
				setupInterface.GetDspCon("ConOktBW", out bandwidth);
				setupInterface.GetDspCon("ConOktBase", out octaveBase);
				setupInterface.RecallSettings();
			}
		}

		/// <summary>
		/// The DSP program file of a band layout; FFTAnalyzer names none.
		/// </summary>
		protected virtual string ProgramName(DSPCpbBandwidth program)
		{
			switch (program)
			{
				case DSPCpbBandwidth.Octaves: return "BZ72221";
				case DSPCpbBandwidth.ExtendedLowOctaves: return "BZ72222";
				case DSPCpbBandwidth.ThirdOctaves: return "BZ72223";
				case DSPCpbBandwidth.ExtendedLowThirdOctaves: return "BZ72224";
			}
			return null;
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
		/// each channel to every level it stores. While stacked, both converters measure the stack
		/// channel's transducer, so its correction serves both.
		/// </summary>
		protected void UpdateDBCorrection()
		{
			int value;
			for (TChannels ch = TChannels.Ch1; ch < TChannels.NoOfChannels; ch++)
			{
				setupInterface.GetdBCorrection(stacked ? stackChannel : ch, out value);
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

		#region Outputs, generator and trigger

		/// <summary>
		/// The DSP's own gains and offsets of the output sockets, read once before the first
		/// output setting overwrites them.
		/// </summary>
		private void ReadOutputBaselines()
		{
			if (outputBaselinesRead)
				return;
			outputBaselinesRead = true;
			setupInterface.GetDspParReal("Par_GaiOL1", out auxOutputInitialGain1);
			setupInterface.GetDspParReal("Par_GaiOL2", out auxOutputInitialGain2);
			setupInterface.GetDspParReal("Par_GaiOR2", out headphoneOutputInitialGain2);
			setupInterface.GetDspParReal("Par_OfsOL", out auxOutputInitialOffset);
		}

		/// <summary>
		/// The weighting of an output type that carries the input (InputAWeighted and the like;
		/// plain Input is unweighted, Z); false for any other type.
		/// </summary>
		private static bool InputWeighting(string outputType, out FreqWeight fw)
		{
			fw = FreqWeight.Z;
			switch (outputType)
			{
				case "InputAWeighted": fw = FreqWeight.A; return true;
				case "InputBWeighted": fw = FreqWeight.B; return true;
				case "InputCWeighted": fw = FreqWeight.C; return true;
				case "InputZWeighted":
				case "Input": return true;
			}
			return false;
		}

		/// <summary>
		/// An output gain in dB as a linear factor. From 32.04 dB on the signal is taken from the
		/// R filter node, 32.04 dB lower and a further -0.1 dB; below it 10 dB are added.
		/// </summary>
		private static float OutputGain(float gain, bool input)
		{
			if (gain >= 32.04f)
				return (float)Math.Pow(10.0, (gain - 32.04f) / 20f) * (input ? 0.9885531f : 1.0f);
			return (float)Math.Pow(10.0, (gain + 10.0f) / 20f);
		}

		/// <summary>
		/// Splits a linear gain into an integer stage and a Q23 fraction (2^23 is 1.0) of the
		/// baseline, which the DSP holds as factor - 1.
		/// </summary>
		private void SetTwoStageGain(string stage1Par, string stage2Par, float initialGain2, float gain)
		{
			int stage1 = Math.Max(1, (int)Math.Ceiling(gain));
			setupInterface.SetDspPar(stage1Par, stage1);
			setupInterface.SetDspPar(stage2Par, (int)(((initialGain2 + 1.0f) * gain / stage1 - 1.0f) * 8388608f));
		}

		/// <summary>
		/// The DAC stays powered off (the flag is inverted: EOn is off) while neither socket
		/// carries a signal.
		/// </summary>
		private void UpdateDACPower()
		{
			setupInterface.DACPower = headphoneOutput == HeadphoneOutputType.AnnotationsOnly && auxOutput == AUXOutputType.Off ? TOnOff.EOn : TOnOff.EOff;
		}

		/// <summary>
		/// The headphone takes the generator on OR1 and the input (or AGC) on OR2.
		/// </summary>
		private void SetHeadphoneOutput()
		{
			ReadOutputBaselines();
			FreqWeight fw;
			bool input = InputWeighting(headphoneOutput.ToString(), out fw);
			setupInterface.SetDspSwi("Swi_AnaOR1", generatorSignalInHeadphone ? "NodGenCos" : "NodZero");
			if (headphoneAGC)
			{
				setupInterface.SetDspSwi("Swi_AnaOR2", "NodAGC0");
				setupInterface.SetDspSwi("Swi_AGC0H", input ? FilterNode(fw, "L") : "NodZero");
				setupInterface.SetDspSwi("Swi_AGC0L", input ? FilterNode(fw, "R") : "NodZero");
				setupInterface.SetDspPar("Par_GaiOR2", (int)(((headphoneOutputInitialGain2 + 1.0f) * (float)Math.Pow(10.0, headphoneOutputInputGain / 20f) - 1.0f) * 8388608f));
			}
			else
			{
				setupInterface.SetDspSwi("Swi_AnaOR2", "NodGain1");
				setupInterface.SetDspSwi("Swi_Gain1", input ? FilterNode(fw, headphoneOutputInputGain >= 32.04f ? "R" : "L") : "NodZero");
				SetTwoStageGain("Par_Gain1", "Par_GaiOR2", headphoneOutputInitialGain2, OutputGain(headphoneOutputInputGain, input));
			}
		}

		public virtual HeadphoneOutputType HeadphoneOutput
		{
			get { return headphoneOutput; }
			set
			{
				headphoneOutput = value;
				SetHeadphoneOutput();
				UpdateDACPower();
			}
		}

		public virtual bool HeadphoneAGC
		{
			get { return headphoneAGC; }
			set
			{
				headphoneAGC = value;
				SetHeadphoneOutput();
			}
		}

		/// <summary>
		/// The headphone gain under AGC, 10..65 dB. It shares the stored gain with
		/// HeadphoneOutputInputGain, which is kept 10 dB higher.
		/// </summary>
		public virtual float HeadphoneOutputInputGainAGC
		{
			get { return headphoneOutputInputGain; }
			set
			{
				headphoneOutputInputGain = value;
				SetHeadphoneOutput();
			}
		}

		/// <summary>
		/// The headphone gain of the input, -40..30 dB.
		/// </summary>
		public virtual float HeadphoneOutputInputGain
		{
			get { return headphoneOutputInputGain - 10.0f; }
			set
			{
				headphoneOutputInputGain = value + 10.0f;
				SetHeadphoneOutput();
			}
		}

		/// <summary>
		/// The annotation gain, -4.5..0 dB in 1.5 dB steps, is the codec's master volume on the
		/// 22x0 hardware: the step count goes into both bytes (times 257).
		/// </summary>
		public virtual float HeadphoneOutputAnnotationGain
		{
			get { return headphoneOutputAnnotationGain; }
			set
			{
				headphoneOutputAnnotationGain = value;
				if (PRIROLOR.Platform.Utility.DotNETExtensions.System.BKOperatingSystem.IsType22x0)
				{
					FrontendControl.AC97InitDll(FrontendControl.DEV_AUDIO);
					FrontendControl.AC97RegisterWriteDll(FrontendControl.MASTER_VOLUME_REG, (int)Math.Abs(value * 2.0f / 3.0f) * 257, FrontendControl.DEV_AUDIO);
					FrontendControl.AC97DeinitDll(FrontendControl.DEV_AUDIO);
				}
			}
		}

		/// <summary>
		/// Puts the generator on the headphone's OR1 path.
		/// </summary>
		public virtual bool GeneratorSignalInHeadphone
		{
			get { return generatorSignalInHeadphone; }
			set
			{
				generatorSignalInHeadphone = value;
				SetHeadphoneOutput();
			}
		}

		/// <summary>
		/// The Q23 gain (0x7FFFFF is full) of the generator path OR1 to the headphone.
		/// </summary>
		public virtual int HeadphoneGeneratorOutputGain
		{
			get { return headphoneGeneratorOutputGain; }
			set
			{
				headphoneGeneratorOutputGain = value;
				setupInterface.SetDspPar("Par_GaiOR1", value);
			}
		}

		public virtual int HeadphoneGeneratorOutputDecay
		{
			get { return headphoneGeneratorOutputDecay; }
			set { headphoneGeneratorOutputDecay = value; }
		}

		/// <summary>
		/// The AUX socket (OL): the input through Gain0, a DC level through OL1, or the generator.
		/// The hardware flag is inverted: AuxOut EOn switches the socket off.
		/// </summary>
		private void SetAuxOutput()
		{
			ReadOutputBaselines();
			FreqWeight fw;
			bool input = InputWeighting(auxOutput.ToString(), out fw);
			setupInterface.AuxOut = auxOutput == AUXOutputType.Off ? TOnOff.EOn : TOnOff.EOff;
			if (input || auxOutput == AUXOutputType.Off)
			{
				setupInterface.SetDspSwi("Swi_AnaOL1", "NodZero");
				setupInterface.SetDspSwi("Swi_AnaOL2", "NodGain0");
				setupInterface.SetDspSwi("Swi_Gain0", input ? FilterNode(fw, auxOutputInputGain >= 32.04f ? "R" : "L") : "NodZero");
				SetTwoStageGain("Par_Gain0", "Par_GaiOL2", auxOutputInitialGain2, OutputGain(auxOutputInputGain, input));
				setupInterface.SetDspPar("Par_OfsOL", (int)(auxOutputInitialOffset * 8388608f));
			}
			else if (auxOutput == AUXOutputType.LAF || auxOutput == AUXOutputType.DCVoltage)
			{
				setupInterface.SetDspSwi("Swi_AnaOL1", "NodGain0");
				setupInterface.SetDspSwi("Swi_AnaOL2", "NodZero");
				float offset = auxOutputInitialOffset * 8388608f;
				if (auxOutput == AUXOutputType.LAF)
				{
					// The level's offset follows the dB correction, so it changes with calibration.
					setupInterface.SetDspSwi("Swi_Gain0", "NodDCInstFR1");
					setupInterface.SetDspPar("Par_Gain0", 2);
					setupInterface.SetDspPar("Par_GaiOL1", (int)(0.732715f * auxOutputInitialGain1 * 8388608f));
					offset += frontend.GetDBCorrection(stackChannel) * 375.15f * auxOutputInitialGain1;
				}
				else
				{
					// The level is sent in hundredths of a volt, truncated.
					setupInterface.SetDspParArray("Par_Host", 0, (int)(auxDCOutputLevel * 100));
					setupInterface.SetDspSwi("Swi_Gain0", "NodHost0");
					setupInterface.SetDspPar("Par_Gain0", 376);
					setupInterface.SetDspPar("Par_GaiOL1", (int)(0.997739f * auxOutputInitialGain1 * 8388608f));
				}
				setupInterface.SetDspPar("Par_OfsOL", (int)offset);
			}
			else if (auxOutput == AUXOutputType.Generator)
			{
				setupInterface.SetDspSwi("Swi_AnaOL1", "NodGenCos");
				setupInterface.SetDspSwi("Swi_AnaOL2", "NodZero");
			}
		}

		public virtual AUXOutputType AUXOutput
		{
			get { return auxOutput; }
			set
			{
				auxOutput = value;
				SetAuxOutput();
				UpdateDACPower();
			}
		}

		/// <summary>
		/// The AUX gain of the input, -40..30 dB.
		/// </summary>
		public virtual float AUXOutputInputGain
		{
			get { return auxOutputInputGain; }
			set
			{
				auxOutputInputGain = value;
				SetAuxOutput();
			}
		}

		/// <summary>
		/// The AUX DC level in volts, 0..10 V.
		/// </summary>
		public virtual float AUXDCOutputLevel
		{
			get { return auxDCOutputLevel; }
			set
			{
				auxDCOutputLevel = value;
				SetAuxOutput();
			}
		}

		/// <summary>
		/// Switches the AUX socket on or off, keeping what it carries.
		/// </summary>
		public virtual bool AnalogOutputOn
		{
			get { return setupInterface.AuxOut == TOnOff.EOff; }
			set { setupInterface.AuxOut = value ? TOnOff.EOff : TOnOff.EOn; }
		}

		/// <summary>
		/// The generator amplitude in volts; full scale is sqrt(10) V.
		/// </summary>
		public virtual float GeneratorAmplitude
		{
			get { return generatorAmplitude; }
			set
			{
				generatorAmplitude = value;
				setupInterface.SetDspPar("Par_GenGC", Conversions.GainVoltsToFraction(value));
			}
		}

		public virtual float GeneratorFrequency
		{
			get { return generatorFrequency; }
			set
			{
				generatorFrequency = value;
				setupInterface.SetDspPar("Par_GenF", Conversions.FrequencyToFraction(value));
			}
		}

		/// <summary>
		/// The tone generator's level in dB, written as the generator's amplitude.
		/// </summary>
		public virtual float ToneGeneratorLevel
		{
			get { return toneGeneratorLevel; }
			set
			{
				toneGeneratorLevel = value;
				setupInterface.SetDspPar("Par_GenGC", Conversions.GainDbToFraction(value));
			}
		}

		/// <summary>
		/// Loopback feeds the generator into the measured input; off restores the chosen input.
		/// </summary>
		public virtual bool Loopback
		{
			get { return loopback; }
			set
			{
				loopback = value;
				setupInterface.SetInput(stackChannel, value ? TInputSignal.Generator : inputSignal[(int)stackChannel]);
			}
		}

		/// <summary>
		/// The test signal is the generator at 1 V looped back into the input.
		/// </summary>
		public virtual bool TestSignal
		{
			get { return testSignal; }
			set
			{
				testSignal = value;
				Loopback = value;
				if (value)
					GeneratorAmplitude = 1.0f;
			}
		}

		/// <summary>
		/// Only the simulator has a calibration variant of each CPB program, which it replays
		/// instead of the program's own recording.
		/// </summary>
		public virtual bool CalibrationSignal
		{
			get { return calibrationSignal; }
			set
			{
				calibrationSignal = value;
				if (setupInterface.Simulator() && dspProgramLoaded && ProgramName(dspProgram) != null)
					setupInterface.Load = dspProgramPath + @"BasicEnv\" + ProgramName(dspProgram) + (value ? "CALIB.BIN" : ".BIN");
			}
		}

		/// <summary>
		/// Charge injection calibration on both channels.
		/// </summary>
		public virtual bool CIC
		{
			get { return cic; }
			set
			{
				cic = value;
				setupInterface.SetCIC(TChannels.Ch1, value ? TOnOff.CICOn : TOnOff.EOff);
				setupInterface.SetCIC(TChannels.Ch2, value ? TOnOff.CICOn : TOnOff.EOff);
			}
		}

		public virtual void CICGenerator(bool on, double adjust)
		{
			cicGenerator = on;
			cicGeneratorAdjust = adjust;
		}

		/// <summary>
		/// Asks the DSP to flag the next data with the sync bit of Par_Mode, which the splitter
		/// reports as SyncInfo.
		/// </summary>
		public virtual bool SyncInfo
		{
			get { return syncInfo; }
			set
			{
				int mode;
				syncInfo = value;
				setupInterface.GetDspPar("Par_Mode", out mode);
				setupInterface.SetDspPar("Par_Mode", value ? mode | frontend.GPSync : mode & ~frontend.GPSync);
			}
		}

		/// <summary>
		/// The input gain of a channel in dB (0, 10, 20 or 30). TGain runs in reverse: 0 dB is
		/// 3 and 30 dB is 0.
		/// </summary>
		public virtual void SetInputgain(TChannels ch, int gain)
		{
			setupInterface.SetGain(ch, (TGain)(3 - gain / 10));
		}

		public virtual int GetInputgain(TChannels ch)
		{
			TGain gain;
			setupInterface.GetGain(ch, out gain);
			return (3 - (int)gain) * 10;
		}

		public virtual AccelerometerType AccelerometerType
		{
			get { return accelerometerType[(int)TChannels.Ch1]; }
			set
			{
				SetAccelerometerType(TChannels.Ch1, value);
				SetAccelerometerType(TChannels.Ch2, value);
			}
		}

		public virtual AccelerometerType GetAccelerometerType(TChannels ch)
		{
			return accelerometerType[(int)ch];
		}

		public virtual void SetAccelerometerType(TChannels ch, AccelerometerType value)
		{
			accelerometerType[(int)ch] = value;
		}

		public virtual bool Actuator
		{
			get { return actuator; }
			set { actuator = value; }
		}

		public virtual void ClearActuator()
		{
			actuator = false;
		}

		/// <summary>
		/// The trigger input at fixed levels; the hardware flag is inverted (EOff enables). The
		/// hysteresis is set before the level so that it triggers above the level.
		/// </summary>
		public virtual bool ExternalTriggerEnable
		{
			get { return setupInterface.TachoEnable == TOnOff.EOff; }
			set
			{
				if (value)
				{
					setupInterface.TachoEnable = TOnOff.EOff;
					setupInterface.TachoHysteresisInt = 1;
					setupInterface.TachoTrigLevelInt = 2;
				}
				else
					setupInterface.TachoEnable = TOnOff.EOn;
			}
		}

		public virtual bool ExternalTrigger
		{
			get { return setupInterface.TachoResult; }
		}

		/// <summary>
		/// The trigger input at the level set in TachoVoltage.
		/// </summary>
		public virtual bool TachoVoltageEnableDisable
		{
			get { return setupInterface.TachoEnable == TOnOff.EOff; }
			set { setupInterface.TachoEnable = value ? TOnOff.EOff : TOnOff.EOn; }
		}

		public virtual float TachoVoltage
		{
			get { return setupInterface.TachoTrigLevel; }
		}

		#endregion

		#region Noise generator

		public virtual bool NoiseGeneratorOn
		{
			get { return noiseGeneratorOn; }
			set { noiseGeneratorOn = value; }
		}

		public virtual bool NoiseGeneratorInternal
		{
			get { return noiseGeneratorInternal; }
			set { noiseGeneratorInternal = value; }
		}

		public virtual NoiseGeneratorType NoiseGeneratorType
		{
			get { return noiseGeneratorType; }
			set { noiseGeneratorType = value; }
		}

		public virtual float NoiseGeneratorLevel
		{
			get { return noiseGeneratorLevel; }
			set { noiseGeneratorLevel = value; }
		}

		public virtual SoundSourceEqualizationType NoiseGeneratorEqualization
		{
			get { return noiseGeneratorEqualization; }
			set { noiseGeneratorEqualization = value; }
		}

		/// <summary>
		/// The band range of the noise, as band indexes of the bandwidth.
		/// </summary>
		public virtual void SetNoiseGeneratorFrequencyRange(CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
		{
			noiseGeneratorBandwidth = bandwidth;
			noiseGeneratorLowerIndex = lowerIndex;
			noiseGeneratorHigherIndex = higherIndex;
		}

		#endregion

		#region Sound recording and FFT

		public virtual SoundSampleFrequency SoundSampleFreq
		{
			get { return (SoundSampleFrequency)setupInterface.SoundSampleFrequency; }
			set { setupInterface.SoundSampleFrequency = (TSoundSampleFrequency)value; }
		}

		public virtual SoundBitsPerSample SoundBitsPerSample
		{
			get { return (SoundBitsPerSample)setupInterface.SoundBitsPerSample; }
			set { setupInterface.SoundBitsPerSample = (TSoundBitsPerSample)value; }
		}

		/// <summary>
		/// The peak a channel records, as a linear factor of full scale: 256 / Par_GaiSOR at the
		/// full scale (levels in hundredths of a dB, so /2000 is an amplitude power of ten).
		/// Ranges of 90 dB and below take the low filter node, 42.14 dB further down.
		/// </summary>
		public virtual float GetMaxSoundRecordingLevel(TChannels ch)
		{
			int gain, fs;
			setupInterface.GetDspPar("Par_GaiSOR", out gain);
			setupInterface.GetFullScale(ch, out fs);
			if (GetMaxRecordingLevel(ch) > MaxRecordingLevel.Max100dB)
				fs -= 4214;
			return 256.0f / gain * (float)Math.Pow(10, (fs + 301 - 9398) / 2000.0f);
		}

		public virtual int GetSoundBufferLimits(out long startTime, out long stopTime)
		{
			return setupInterface.GetSoundBufferLimits(out startTime, out stopTime);
		}

		public virtual int FrequencySpan
		{
			get { return frequencySpan; }
			set
			{
				frequencySpan = value;
				setupInterface.SetDspPar("Par_FreqSpan", value);
			}
		}

		/// <summary>
		/// 100 lines are an FFT of 2^7, each doubling of the lines one more.
		/// </summary>
		public virtual int NumberOfLines
		{
			get { return numberOfLines; }
			set
			{
				numberOfLines = value;
				int l2n = 7;
				for (int n = value; n > 100; n /= 2)
					l2n++;
				setupInterface.SetDspPar("Par_FFTL2N", l2n);
			}
		}

		public virtual float CenterFrequency
		{
			get { return centerFrequency; }
			set
			{
				centerFrequency = value;
				setupInterface.SetDspParReal("Par_CenterFrequency", value);
			}
		}

		/// <summary>
		/// The trigger delay in samples (negative: pre-trigger).
		/// </summary>
		public virtual int Delay
		{
			get { return delay; }
			set { delay = value; }
		}

		public virtual int HoldOffTime
		{
			get { return holdOffTime; }
			set { holdOffTime = value; }
		}

		#endregion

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
