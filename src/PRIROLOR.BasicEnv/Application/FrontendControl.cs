/*
 * Controls a DSP-based measurement front end through an IFrontendWrapper created in the
 * constructor. It loads a DSP program binary and programs result-selection masks, signal-routing
 * switches and numeric parameters by name, and it copies the chosen weightings and statistics base
 * into a SplitterBase. The constructor runs a fixed order of steps: program load, command
 * constants, defaults, stop, input and microphone settings, then the cached output gains. Later
 * setters rely on that order. State is shared across members: stackChannel, chosen by Input, is
 * the channel for the HPF, gain, full-scale, calibration-read and dB-correction calls; the cached
 * calibrated output gains feed both output-gain computations; and the stop, pause and reset bits
 * are reloaded whenever DSPProgram changes. Measurement control reads and rewrites the Par_Mode
 * word, and Dispose shuts the wrapper down once.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Keeps most settings it has pushed to the DSP in private fields, so their getters answer
	/// without reading the DSP back. Levels, input gain, sensitivity, dB correction, trigger and
	/// Matron state are the exceptions: those getters query the wrapper each time.
	/// </summary>
	internal class FrontendControl : IDisposable
	{
		/// <summary>
		/// Signature of OnCPBBandsChangedEvent. DSPProgram raises it with the values read from the
		/// loaded program's ConOktFirstIdx, ConOktNIdx, ConOktBW and ConOktBase constants.
		/// </summary>
		public delegate void CPBBandsChanged(int firstBandIndex, int noOfBands, int bandWidth, int octaveBase);

		public enum DspState
		{
			Running,
			InPause,
			Stopped,
			NoOfStates
		}

		/// <summary>
		/// Decides which sound-output command bit SelectSoundMask returns: UpperChannel gives
		/// MSndOL, LowerChannel gives MSndOR.
		/// </summary>
		private enum SoundChannel
		{
			UpperChannel,
			LowerChannel
		}

		/// <summary>
		/// Linear factor applied to an output gain at or above the 32.04 threshold.
		/// 20·log10(0.9885531) is about −0.1 dB, matching its name; the 0 dB factor below is 1.
		/// </summary>
		private const float CorrectionFactorMinus01dB = 0.9885531f;
		private const float CorrectionFactor0dB = 1.0f;
		internal const int DEV_AUDIO = 2;			// Audio device
		internal const int MASTER_VOLUME_REG = 2;	// Controller reg. for master volume
		private const string AC97DllName = "AC97.dll";

		#region DLL imports

		/// <summary>
		/// Every AC97 call in this class is bracketed by AC97InitDll and AC97DeinitDll on
		/// DEV_AUDIO, so the device is opened and closed around each single register access.
		/// </summary>
		[DllImport(AC97DllName, EntryPoint = "AC97Init")]
		internal static extern int AC97InitDll(int dev);

		[DllImport(AC97DllName, EntryPoint = "AC97Deinit")]
		internal static extern int AC97DeinitDll(int dev);

		[DllImport(AC97DllName, EntryPoint = "AC97RegisterRead")]
		private static extern int AC97RegisterReadDll(int offset,out int pData,int dev);

		[DllImport(AC97DllName, EntryPoint = "AC97RegisterWrite")]
		internal static extern int AC97RegisterWriteDll(int offset,int data,int dev);

		#endregion

		#region Simulator flags

		// Works fine for versions >= BZ 7221 0.01 (PC) and >= BZ 7221 0.02 (DSP) 
		private const int LInst_Mask		= 0x00000089;
		/// <summary>
		/// Bit flags OR-ed into the DSP result-selection words Par_MeSET, Par_MeR1/2, Par_MePau and
		/// Par_MeL1/2. LInst_Mask (0x89) holds LInst_F_Mask (0x01) and LInst_S_Mask (0x08) plus
		/// 0x80, so any set that includes LInst_Mask has both time weightings.
		/// </summary>
		private const int LInst_F_Mask		= 0x00000001;
		private const int LInst_S_Mask		= 0x00000008;
		private const int LMin_Mask			= 0x00000112;
		private const int LMax_Mask			= 0x00000224;
		private const int Leq_Mask			= 0x00000040;
		private const int Lim_Mask			= 0x00000400;
		private const int LPeak_Mask		= 0x00000800;
		private const int Overload_Mask		= 0x00001000;
		private const int ShortLeq_Mask		= 0x00002000;
		private const int ShortLPeak_Mask	= 0x00004000;
		private const int ShortOverload_Mask= 0x00008000;

		/// <summary>
		/// Flags from 0x10000 up to 0x400000 select CPB (band) results, with separate F and S
		/// variants for instantaneous, minimum and maximum.
		/// </summary>
		private const int LInstCPB_F_Mask	= 0x00010000;
		private const int LMinCPB_F_Mask	= 0x00020000;
		private const int LMaxCPB_F_Mask	= 0x00040000;
		private const int LInstCPB_S_Mask	= 0x00080000;
		private const int LMinCPB_S_Mask	= 0x00100000;
		private const int LMaxCPB_S_Mask	= 0x00200000;
		private const int LeqCPB_Mask		= 0x00400000;

		/// <summary>
		/// OR-ed into every result mask the constructor programs: all four Par_MeSET slots,
		/// Par_MeR1, Par_MeR2, Par_MePau, Par_MeL1 and Par_MeL2.
		/// </summary>
		private const int Header_Mask		= 0x00800000;

		#endregion

		/// <summary>
		/// Band layout read from DSP constants after each program load. It is exposed through
		/// read-only properties and passed on by OnCPBBandsChanged.
		/// </summary>
		private int noOfBands;
		private int firstBandIndex;
		private int bandwidth;
		private int octaveBase;
		/// <summary>
		/// Receives copies of settings sent to the DSP: statistics base, peak, broadband and CPB
		/// weightings, and the simulator file name.
		/// </summary>
		private SplitterBase splitter;
		private FrontendBase frontend;
		/// <summary>
		/// All DSP, hardware and sound-file operations go through this wrapper, created once in the
		/// constructor and shut down in Dispose(bool).
		/// </summary>
		private IFrontendWrapper setupInterface;
		/// <summary>
		/// Initialised to LowerChannel and not reassigned in this class, so SelectSoundMask yields
		/// MSndOR.
		/// </summary>
		private SoundChannel soundChannel = SoundChannel.LowerChannel;

		/// <summary>
		/// Starts as Octaves, so the constructor's assignment of ThirdOctaves to DSPProgram is a
		/// change and the setter really loads a program.
		/// </summary>
		private DSPCpbBandwidth dspProg;
		private StatisticsBase statisticsBase;
		
		/// <summary>
		/// HPF coefficients copied from the last microphone correction table by SetMicCorr.
		/// SetDigitalHighPassFilter writes one of them depending on the loaded program family. Both
		/// stay 0 until a table has been applied.
		/// </summary>
		private int normalHighPassFilter = 0;
		private int extendedHighPassFilter = 0;
		private String dspProgramPath;

		/// <summary>
		/// Start at the NoOf… sentinel values, so the constructor's first assignment passes each
		/// setter's change check and selects a correction table.
		/// </summary>
		private MicrophoneType microphoneType = MicrophoneType.NoOfMicrophoneTypes;
		private SoundField soundField = SoundField.NoOfSoundFields;
		private WindScreenCorrection windScreenCorrection = WindScreenCorrection.NoOfWindScreenCorrections;

		/// <summary>
		/// Input and HPF use the same sentinel start. stackChannel defaults to Ch1, matching the
		/// Stack(Ch1) call in the constructor.
		/// </summary>
		private TInputSignal inputSignal = TInputSignal.NoOfInputSignals;
		private TChannels stackChannel = TChannels.Ch1;
		private THpfFrequency highPassFilter = THpfFrequency.NoOfHpfFrequencies;

		//For ReadOut of general information
		private int DSPMode;

		//DSP commands
		private int dspStop;
		/// <summary>
		/// dspStop, dspPause and rmsReset hold bit masks taken from DSP constants, not fixed
		/// values. They are re-read after every program load and combined with Par_Mode by the
		/// measurement methods.
		/// </summary>
		private int dspPause;
		private int rmsReset;
		/// <summary>
		/// When true, the headphone path goes through the AGC0 node with a single gain parameter
		/// instead of the two-stage Gain1 path.
		/// </summary>
		private bool headphoneAGC = false;

		/// <summary>
		/// Headphone and AUX output state: the selected source, the requested gain, the correction
		/// factor chosen for the current gain branch, and the calibrated gains and offset cached by
		/// InitializeOutputSocketGainsAndOffsets.
		/// </summary>
		private HeadphoneOutputType headphoneOutput;
		private float headphoneOutputAnnotationGain;
		/// <summary>
		/// Two setters write this one field. HeadphoneOutputInputGain stores its value plus 10 dB,
		/// while HeadphoneOutputInputGainAGC stores its value unshifted.
		/// </summary>
		private float headphoneOutputInputGain;
		private float headphoneOutputGainCorrection;
		private float headphoneOutputInitialGain1;
		private float headphoneOutputInitialGain2;
		private float headphoneOutputInitialOffset;

		private AUXOutputType auxOutput;
		private float auxOutputInputGain;
		private float auxOutputGainCorrection;
		private float auxOutputInitialGain1;
		private float auxOutputInitialGain2;
		private float auxOutputInitialOffset;
		/// <summary>
		/// Volts for AUXOutputType.DCVoltage; sent to the DSP in hundredths through Par_Host[0].
		/// </summary>
		private float auxDCOutputLevel;

		BroadBandFreqWeight broadBandFreqWeightR;
		FreqWeight peakFreqWeightR;
		FreqWeight cPBFreqWeightR;

		//For enabling or disabling recording
		private TSound sound = TSound.Disabled;
		/// <summary>
		/// Reaches the wrapper only when SoundSampleFreq is assigned; the constructor does not
		/// assign it.
		/// </summary>
		private TSoundSampleFrequency soundSampleFrequency = TSoundSampleFrequency.SF16kHz;

		//For soundRecordingGain
		private MaxRecordingLevel maxRecordingLevel = MaxRecordingLevel.Max90dB;
		/// <summary>
		/// While true, Par_GaiSOR is fixed at 256 and Swi_SndOR takes the AGC1 node.
		/// MaxRecordingLevel assignments then only store the level.
		/// </summary>
		private bool soundRecordingAGC = false;
		private FreqWeight soundRecordingFreqWeight = FreqWeight.Z;

		/// <summary>
		/// Command bits read from ConMSndOL and ConMSndOR. SelectSoundMask picks one to set or
		/// clear in Par_Mode when measurement starts or pauses.
		/// </summary>
		private int MSndOL;
		private int MSndOR;

		/// <summary>
		/// Read once from the DSP in the constructor, then written back to Par_ResLim at the end of
		/// StartMeasurement and PauseMeasurement.
		/// </summary>
		private int ParResLim; //For remembering measurement time
		private int ParSOLim;  //For remembering switch to scope time

		/// <summary>
		/// Checked and set under lock in Dispose(bool), so the wrapper shutdown runs only once.
		/// </summary>
		private bool disposed;

		private FrontendControl()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="splitter"></param>
		/// <param name="frontend"></param>
		public FrontendControl(SplitterBase splitter, FrontendBase frontend)
		{
			disposed  = false;
			// The program folder is the application base plus Dsp. Program binaries are loaded
			// from its BasicEnv subfolder; simulator files are named directly in it.
			dspProgramPath = PRIROLOR.Platform.Utility.DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Dsp\";

			try
			{
				//Code below can not be called twice. The DLL-Io sockets do not like to be closed and reopened.
				dspProg = DSPCpbBandwidth.Octaves;

				// splitter must be stored before DSPProgram is assigned, because that setter
				// writes the simulator file name to it.
				this.splitter = splitter;
				this.frontend = frontend;
				// The wrapper is created and given the program folder before any DSP parameter or
				// switch is touched.
				setupInterface = FrontendWrapperFactory.CreateWrapper();
				setupInterface.InitSetup(dspProgramPath);

                // Loads BZ72223.BIN and reads the band constants. It raises
                // OnCPBBandsChangedEvent, which can have no handler yet because construction has
                // not finished. It also applies the Hz5 HPF on stackChannel, still Ch1 here.
                DSPProgram						= DSPCpbBandwidth.ThirdOctaves;

				//Some 'DSP' constants
				splitter.SetupInterface				= setupInterface;
				
				// The command constants come from the loaded program, so they are read only after
				// the DSPProgram assignment above.
				setupInterface.ReadDataMode	= TReadDataMode.Mode16Bites;
				setupInterface.GetDspCon("ConMStop", out dspStop);
				setupInterface.GetDspCon("ConMPause", out dspPause);
				setupInterface.GetDspCon("ConMRMSReset", out rmsReset);

				//Some defaults
				setupInterface.SetCalibrationRelTodBV(TChannels.Ch1, (int)(120.00*100));
				setupInterface.SetCalibrationRelTodBV(TChannels.Ch2, (int)(120.00*100));

				setupInterface.Stack(TChannels.Ch1);

				// Par_TiPre entries are in hundredths: PreTime2000ms gets 1000, PreTime500ms 100,
				// PreTime62p5ms 10 and PreTimeIndividual 200. Because this runs after the
				// DSPProgram assignment, the 200 overrides the 100 that the ThirdOctaves branch
				// wrote.
				setupInterface.SetDspParArray("Par_TiPre", (int)TPreTimes.PreTime2000ms, (int)(10.00*100));
				setupInterface.SetDspParArray("Par_TiPre", (int)TPreTimes.PreTime500ms, (int)(1.00*100));
				setupInterface.SetDspParArray("Par_TiPre", (int)TPreTimes.PreTime62p5ms, (int)(0.10*100));
				setupInterface.SetDspParArray("Par_TiPre", (int)TPreTimes.PreTimeIndividual, (int)(2.00*100));

				// Par_MeSET holds four result masks in slots 0 to 3. The StatisticsBase setter
				// later changes single bits of slot 1.
				setupInterface.SetDspParArray("Par_MeSET", 3,
					Overload_Mask | LPeak_Mask | Lim_Mask | LMin_Mask | LMax_Mask | Leq_Mask | LMinCPB_F_Mask | LMaxCPB_F_Mask | LMinCPB_S_Mask | LMaxCPB_S_Mask | LeqCPB_Mask | Header_Mask);
				setupInterface.SetDspParArray("Par_MeSET", 2,
					LInst_Mask | ShortLeq_Mask | ShortOverload_Mask | Header_Mask);
				setupInterface.SetDspParArray("Par_MeSET", 1,
					LInst_F_Mask | Header_Mask);
				setupInterface.SetDspParArray("Par_MeSET", 0,
					LInstCPB_F_Mask | LInstCPB_S_Mask | Header_Mask);

				// Par_MeR1 and Par_MeR2 differ only in LPeak_Mask, which Par_MeR2 leaves out.
				setupInterface.SetDspPar("Par_MeR1", LInst_Mask | LMin_Mask | LMax_Mask | Leq_Mask | Lim_Mask | LPeak_Mask | ShortLeq_Mask | LInstCPB_F_Mask | LMinCPB_F_Mask | LMaxCPB_F_Mask | LInstCPB_S_Mask | LMinCPB_S_Mask | LMaxCPB_S_Mask | LeqCPB_Mask | Header_Mask);
				setupInterface.SetDspPar("Par_MeR2", LInst_Mask | LMin_Mask | LMax_Mask | Leq_Mask | Lim_Mask | ShortLeq_Mask | LInstCPB_F_Mask | LMinCPB_F_Mask | LMaxCPB_F_Mask | LInstCPB_S_Mask | LMinCPB_S_Mask | LMaxCPB_S_Mask | LeqCPB_Mask | Header_Mask);
				setupInterface.SetDspPar("Par_MePau", LInst_Mask | LMax_Mask | Overload_Mask | ShortOverload_Mask | LInstCPB_F_Mask | LInstCPB_S_Mask | Header_Mask);

				setupInterface.SetDspPar("Par_MeL1", Overload_Mask | ShortOverload_Mask | Header_Mask);
				setupInterface.SetDspPar("Par_MeL2", Header_Mask);

				setupInterface.GetDspCon("ConMSndOL", out MSndOL);
				setupInterface.GetDspCon("ConMSndOR", out MSndOR);

				// Both sound outputs start on the unweighted filter nodes. MaxRecordingLevel and
				// SoundRecordingAGC later re-route Swi_SndOR.
				setupInterface.SetDspSwi("Swi_SndOL", "NodFilLL");
				setupInterface.SetDspSwi("Swi_SndOR", "NodFilLR");

				// Captures the DSP's current limit values so they can be written back later; they
				// are never changed by this class.
				setupInterface.GetDspPar("Par_ResLim", out ParResLim);
				setupInterface.GetDspPar("Par_SOLim", out ParSOLim);

				setupInterface.SetDspSwi("Swi_WFilL", "NodAnaIL");
				setupInterface.SetDspSwi("Swi_WFilR", "NodAnaIR");

				// Weightings are assigned through their properties, so the DSP switches and the
				// splitter are updated together.
				BroadBandFreqWeightR = BroadBandFreqWeight.AC;
				CPBFreqWeightR = FreqWeight.Z;
				PeakFreqWeightR = FreqWeight.C;

				// The DSP is put into stop before the front-end defaults below are applied.
				StopMeasurement();

				// Input must come before HighPassFilter, because the HPF call targets the
				// stackChannel that Input chooses.
				Input = TInputSignal.Microphone;
				PolVoltage = PolVolt.V0;
				// MicrophoneType, SoundField and WindScreenCorrection each reselect the correction
				// table on change. So the table is written up to three times here, and only the
				// last one, for all three final values, remains.
				MicrophoneType = MicrophoneType.M4189;
				SoundField = SoundField.FreeField;
				WindScreenCorrection = WindScreenCorrection.NoCorrection;
				// DSPProgram already set the filter to Hz5, so this assignment matches the stored
				// value and sends nothing.
				HighPassFilter = THpfFrequency.Hz5;
				StatisticsBase = PRIROLOR.BasicEnv.Application.StatisticsBase.LAF;
				SoundEnable = FrontendSettings.SoundRecording.Off;
				MaxRecordingLevel = MaxRecordingLevel.Max90dB;
				SoundRecordingAGC = false;
				SoundRecordingFreqWeight = FreqWeight.Z;
				// Must follow the program load, because the cached gains and offsets are read from
				// the running DSP program.
				InitializeOutputSocketGainsAndOffsets();

				setupInterface.DACPower = TOnOff.EOn;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Sets DSP to use the chosen statistics base
		/// </summary>
		public StatisticsBase StatisticsBase
		{
			get { return statisticsBase; }
			// Read-modify-write of Par_MeSET slot 1 that changes only the F and S bits: Leq clears
			// both, LAF sets F and clears S, LAS sets S and clears F. Other values are stored and
			// sent to the splitter without touching the DSP. For example, slot 1 set to 0x800001
			// (LInst_F | Header) becomes 0x800008 for LAS.
			set
			{
				statisticsBase = value;
				splitter.StatisticsBase = value;

				int i;
				switch (statisticsBase)
				{
					case StatisticsBase.Leq:
						setupInterface.GetDspParArray("Par_MeSET", 1, out i);
						i = i & ~LInst_S_Mask;
						i = i & ~LInst_F_Mask;
						setupInterface.SetDspParArray("Par_MeSET", 1, i);
						break;
					case StatisticsBase.LAF:
						setupInterface.GetDspParArray("Par_MeSET", 1, out i);
						i = i & ~LInst_S_Mask;
						i = i | LInst_F_Mask;
						setupInterface.SetDspParArray("Par_MeSET", 1, i);
						break;
					case StatisticsBase.LAS:
						setupInterface.GetDspParArray("Par_MeSET", 1, out i);
						i = i & ~LInst_F_Mask;
						i = i | LInst_S_Mask;
						setupInterface.SetDspParArray("Par_MeSET", 1, i);
						break;
				}
			}
		}

		public FreqWeight PeakFreqWeightR
		{
			get	{ return peakFreqWeightR; }
			// A, C and Z route the left and right peak detectors to the A, C or unweighted
			// (…LL/…LR) filter nodes. Any other value changes no switch but is still stored and
			// sent to the splitter.
			set
			{
				FreqWeight fw = value;
				switch (fw)
				{
					case FreqWeight.A:
						setupInterface.SetDspSwi("Swi_DetPL", "NodFilAL");
						setupInterface.SetDspSwi("Swi_DetPR", "NodFilAR");
						break;

					case FreqWeight.C:
						setupInterface.SetDspSwi("Swi_DetPL", "NodFilCL");
						setupInterface.SetDspSwi("Swi_DetPR", "NodFilCR");
						break;

					case FreqWeight.Z:
						setupInterface.SetDspSwi("Swi_DetPL", "NodFilLL");
						setupInterface.SetDspSwi("Swi_DetPR", "NodFilLR");
						break;
				}

				peakFreqWeightR = value;
				splitter.PeakFreqWeightR = value;
			}
		}

		public void DoInternalCalibration()
		{
			// The cached gains are refreshed before the two Set… methods run, because both compute
			// their DSP values from those cached figures.
			setupInterface.DoInternalCalibration();

			//After calibration is done the gain will change thus align the gains and selectors
			InitializeOutputSocketGainsAndOffsets();
			SetAuxOutputSelectorAndInputGain();
			SetHeadphoneOutputSelectorAndInputGain();
		}

		/// <summary>
		/// Broadband channel right
		/// </summary>
		public BroadBandFreqWeight BroadBandFreqWeightR
		{
			get { return broadBandFreqWeightR; }
			// Each choice sets detector 1 to the first named weighting and detector 2 to the
			// second, on both sides. The splitter gets the two single weightings rather than the
			// pair.
			set
			{
				BroadBandFreqWeight bbfw = value;
				switch (bbfw)
				{
					case BroadBandFreqWeight.AC:
						setupInterface.SetDspSwi("Swi_DetL1", "NodFilAL");
						setupInterface.SetDspSwi("Swi_DetL2", "NodFilCL");
						setupInterface.SetDspSwi("Swi_DetR1", "NodFilAR");
						setupInterface.SetDspSwi("Swi_DetR2", "NodFilCR");
						splitter.FreqWeightR1 = FreqWeight.A;
						splitter.FreqWeightR2 = FreqWeight.C;
						break;

					case BroadBandFreqWeight.AZ:
						setupInterface.SetDspSwi("Swi_DetL1", "NodFilAL");
						setupInterface.SetDspSwi("Swi_DetL2", "NodFilLL");
						setupInterface.SetDspSwi("Swi_DetR1", "NodFilAR");
						setupInterface.SetDspSwi("Swi_DetR2", "NodFilLR");
						splitter.FreqWeightR1 = FreqWeight.A;
						splitter.FreqWeightR2 = FreqWeight.Z;
						break;

					case BroadBandFreqWeight.CZ:
						setupInterface.SetDspSwi("Swi_DetL1", "NodFilCL");
						setupInterface.SetDspSwi("Swi_DetL2", "NodFilLL");
						setupInterface.SetDspSwi("Swi_DetR1", "NodFilCR");
						setupInterface.SetDspSwi("Swi_DetR2", "NodFilLR");
						splitter.FreqWeightR1 = FreqWeight.C;
						splitter.FreqWeightR2 = FreqWeight.Z;
						break;
				}

				broadBandFreqWeightR = value;
			}
		}

		/// <summary>
		/// Frequency weighting in the CPB Filter
		/// </summary>
		public FreqWeight CPBFreqWeightR
		{
			get	{ return cPBFreqWeightR; }
			// Selects which filter node feeds the band-pass (CPB) filters on each side; the
			// splitter receives the same value.
			set
			{
				FreqWeight fw = value;
				switch (fw)
				{
					case FreqWeight.A:
						setupInterface.SetDspSwi("Swi_BPFL", "NodFilAL");
						setupInterface.SetDspSwi("Swi_BPFR", "NodFilAR");
						break;

					case FreqWeight.C:
						setupInterface.SetDspSwi("Swi_BPFL", "NodFilCL");
						setupInterface.SetDspSwi("Swi_BPFR", "NodFilCR");
						break;

					case FreqWeight.Z:
						setupInterface.SetDspSwi("Swi_BPFL", "NodFilLL");
						setupInterface.SetDspSwi("Swi_BPFR", "NodFilLR");
						break;
				}

				cPBFreqWeightR = value;
				splitter.CPBFreqWeightR = value;
			}
		}

		/// <summary>
		/// Activates all previously set measurement modes, enables SetSettlingTime and SetBuffertimes
		/// NOTE: Uses now the new inner fast method of programming the DSP.
		/// </summary>
		public void StartMeasurement()
		{
			// Set programmed modes
			setupInterface.GetDspPar("Par_Mode", out DSPMode);
			setupInterface.SetDspPar("Par_Mode", rmsReset | DSPMode);
			setupInterface.SetSetttlingTime(200);

			// Wait for the setttling time
			int time;
			setupInterface.GetSetttlingTime(out time);
			Thread.Sleep(time);

			//Then de-activate the RMS reset bit
			if (TSound.Disabled == sound)
			{
				// DSPMode still holds the word read before the reset bit was set, so reset is
				// cleared by masking that earlier word.
				setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode & ~SelectSoundMask);
			}
			else
			{
				// Evaluates as (~rmsReset & DSPMode) | SelectSoundMask: reset is cleared first,
				// then the sound bit is added.
				setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode | SelectSoundMask);
			}

			Thread.Sleep(1000);

			// Deactivate pause or stop
			setupInterface.GetDspPar("Par_Mode", out DSPMode);
			setupInterface.SetDspPar("Par_Mode", ~(dspStop | dspPause) & DSPMode);

			setupInterface.SetDspPar("Par_ResLim", ParResLim);
		}

		public void ContinueMeasurement()
		{
			// Clears stop and pause in one write, without the reset, settling and sound-bit steps
			// of StartMeasurement.
			setupInterface.GetDspPar("Par_Mode", out DSPMode);
			setupInterface.SetDspPar("Par_Mode", ~(dspStop | dspPause) & DSPMode);
		}

		/// <summary>
		/// De-activate all programmed modes
		/// </summary>
		public void StopMeasurement()
		{
			setupInterface.GetDspPar("Par_Mode", out DSPMode);
			// Clears reset here, then clears pause and sets stop, all in a single Par_Mode write.
			DSPMode = ~rmsReset & DSPMode;
			setupInterface.SetDspPar("Par_Mode", dspStop | (~dspPause & DSPMode));
		}

		public void PauseMeasurement()
		{
			// Sets or clears the sound bit, as StartMeasurement does, then sets pause, clears stop
			// and restores Par_ResLim.
			setupInterface.GetDspPar("Par_Mode", out DSPMode);

			if (TSound.Disabled == sound)
			{
				setupInterface.SetDspPar("Par_Mode", DSPMode & ~SelectSoundMask);
			}
			else
			{
				setupInterface.SetDspPar("Par_Mode", DSPMode | SelectSoundMask);
			}

			Thread.Sleep(1);

			// Deactivate stop and set pause
			setupInterface.GetDspPar("Par_Mode", out DSPMode);
			setupInterface.SetDspPar("Par_Mode", dspPause | (~dspStop & DSPMode));
			setupInterface.SetDspPar("Par_ResLim", ParResLim);
		}

		public void ResetMeasurement()
		{
			// Set reset bit only
			setupInterface.GetDspPar("Par_Mode", out DSPMode);
			setupInterface.SetDspPar("Par_Mode", rmsReset | DSPMode);
			Thread.Sleep(200);
			setupInterface.SetDspPar("Par_Mode", ~rmsReset & DSPMode);
		}

		public void WaitForSettling()
		{
			// Wait for the setttling time
			int time;
			// The settling time comes from the wrapper, in milliseconds as Thread.Sleep takes it.
			setupInterface.GetSetttlingTime(out time);
			Thread.Sleep(time);
		}

		public void OnDspFail(string message)
		{
			// Always throws after the optional trace, so control never returns to the caller.
			if (Debug.TraceError)
				Debug.Trace("{0}: OnDspFail, message = \"{1}\"", ToString(), message);

			string errorString = "Fatal error in Dsp hardware: " + message;
			throw new Exception(errorString);
		}

		/// <summary>
		/// Input connector. Posible values: TQInputSignal.InputSignalPrePol TQInputSignal.InputSignalPostPol
		/// </summary>
		public TInputSignal Input
		{
			get	{ return inputSignal; }
			set
			{
				// Repeating the current value does nothing. Microphone selects Ch1; Direct and any
				// other value select Ch2. The wrapper then stacks that channel and sets the input
				// on it.
				if (inputSignal != value)
				{
					inputSignal = value;
					TInputSignal input = value;
					switch (input)
					{
						case TInputSignal.Microphone: //Post
							stackChannel = TChannels.Ch1;
							break;
						case TInputSignal.Direct: //Pre
							stackChannel = TChannels.Ch2;
							break;
						default:
							stackChannel = TChannels.Ch2;
							break;
					}

					setupInterface.Stack(stackChannel);
					setupInterface.SetInput(stackChannel, value);
				}
			}
		}

		/// <summary>
		/// High pass filter. Allowed values, only big F:~  HPFLess: TQHPFSwitch.HPFLess, HPF15: TQHPFSwitch.HPF15Hz, HPF144: TQHPFSwitch.HPF144Hz
		/// </summary>
		public THpfFrequency HighPassFilter
		{
			get	{ return highPassFilter; }
			set
			{
				if (highPassFilter != value)
				{
					// Sets the analog HPF on stackChannel, then sends the digital HPF coefficient
					// that matches the loaded program.
					highPassFilter = value;
					setupInterface.SetHpf(stackChannel, value);
					SetDigitalHighPassFilter();
				}
			}
		}

		private void SetDigitalHighPassFilter()
		{
			// Octaves and ThirdOctaves get normalHighPassFilter; the two extended-low programs get
			// extendedHighPassFilter. The same value goes to left and right.
			switch (dspProg)
			{
				case DSPCpbBandwidth.Octaves:
				case DSPCpbBandwidth.ThirdOctaves:
					setupInterface.SetDspPar("Par_KhpfL", normalHighPassFilter);
					setupInterface.SetDspPar("Par_KhpfR", normalHighPassFilter);
					break;
				case DSPCpbBandwidth.ExtendedLowOctaves:
				case DSPCpbBandwidth.ExtendedLowThirdOctaves:
					setupInterface.SetDspPar("Par_KhpfL", extendedHighPassFilter);
					setupInterface.SetDspPar("Par_KhpfR", extendedHighPassFilter);
					break;
			}
		}

		public void Suspend()
		{
			setupInterface.Suspend();
		}

		public void UnSuspend()
		{
			setupInterface.Resume();
		}

		#region Class Set/Get Property methods

		//Adds +/-200V functionality to the Front End
		public PolVolt PolVoltage
		{
			// The wrapper flag is the inverse of the voltage name: EOn reads as V0 and EOff as
			// V200. The setter maps back the same way, so any value other than V0 selects EOff.
			get
			{
				if (setupInterface.PolVolt == TOnOff.EOn)
					return PolVolt.V0;
				else
					return PolVolt.V200;
			}
			set
			{
				if (value == PolVolt.V0)
					setupInterface.PolVolt = TOnOff.EOn;
				else
					setupInterface.PolVolt = TOnOff.EOff;
			}
		}

		/// <summary>
		/// Initializes local variables stored in DSP. 
		/// Must be called at start up and when new calibration is done.
		/// </summary>
		public void InitializeOutputSocketGainsAndOffsets()
		{
			// OL parameters are cached as the AUX reference values and OR parameters as the
			// headphone ones. SetAuxOutputSelectorAndInputGain and
			// SetHeadphoneOutputSelectorAndInputGain scale these references rather than the
			// current DSP values.
			setupInterface.GetDspParReal("Par_GaiOL1", out auxOutputInitialGain1);
			setupInterface.GetDspParReal("Par_GaiOL2", out auxOutputInitialGain2);
			setupInterface.GetDspParReal("Par_GaiOR1", out headphoneOutputInitialGain1);
			setupInterface.GetDspParReal("Par_GaiOR2", out headphoneOutputInitialGain2);
			setupInterface.GetDspParReal("Par_OfsOL", out auxOutputInitialOffset);
			setupInterface.GetDspParReal("Par_OfsOR", out headphoneOutputInitialOffset);
		}

		/// <summary>
		/// Sets up the headphone output as a whole. Path 1 is zeroed. Path 2 takes either the AGC0
		/// node, with one gain word, or the Gain1 stage, fed by the chosen weighting and split into
		/// an integer Par_Gain1 and a fractional Par_GaiOR2.
		/// </summary>
		private void SetHeadphoneOutputSelectorAndInputGain()
		{
			setupInterface.SetDspSwi("Swi_AnaOR1", "NodZero");

			if (headphoneAGC)
			{
				setupInterface.SetDspSwi("Swi_AnaOR2", "NodAGC0");

				switch (headphoneOutput)
				{
					case HeadphoneOutputType.AnnotationsOnly:
						setupInterface.SetDspSwi("Swi_AGC0H", "NodZero");
						setupInterface.SetDspSwi("Swi_AGC0L", "NodZero");
						break;
					case HeadphoneOutputType.InputAWeighted:
						setupInterface.SetDspSwi("Swi_AGC0H", "NodFilAL");
						setupInterface.SetDspSwi("Swi_AGC0L", "NodFilAR");
						break;
					case HeadphoneOutputType.InputCWeighted:
						setupInterface.SetDspSwi("Swi_AGC0H", "NodFilCL");
						setupInterface.SetDspSwi("Swi_AGC0L", "NodFilCR");
						break;
					case HeadphoneOutputType.InputZWeighted:
						setupInterface.SetDspSwi("Swi_AGC0H", "NodFilLL");
						setupInterface.SetDspSwi("Swi_AGC0L", "NodFilLR");
						break;
				}

				// In AGC mode the whole gain goes into Par_GaiOR2 as (1 + initial)·10^(gain/20) −
				// 1, scaled by 2^23. For example, with initial 0 and gain 6.02, 10^0.301 ≈ 2, so
				// the result is 1.0·2^23 = 8388608. Gain here is the unshifted field.
				float CorrectedHeadphoneOutputInitialGain = headphoneOutputInitialGain2 + 1.0f;
				float attenuation = (float)Math.Pow(10.0, headphoneOutputInputGain / 20f);
				float CorrectedHeadphoneOutputGain = CorrectedHeadphoneOutputInitialGain * attenuation - 1.0f;
				CorrectedHeadphoneOutputGain = CorrectedHeadphoneOutputGain * (float)Math.Pow(2.0, 23);
				setupInterface.SetDspPar("Par_GaiOR2", (int)CorrectedHeadphoneOutputGain);
			}
			else
			{
				setupInterface.SetDspSwi("Swi_AnaOR2", "NodGain1");

				switch (headphoneOutput)
				{
					case HeadphoneOutputType.AnnotationsOnly:
						setupInterface.SetDspSwi("Swi_Gain1", "NodZero");
						headphoneOutputGainCorrection = CorrectionFactor0dB;
						break;
					case HeadphoneOutputType.InputAWeighted:
						// At or above 32.04 the right-side node is used together with the −0.1 dB
						// factor; below it, the left-side node with factor 1. The C and Z cases
						// follow the same rule.
						if (headphoneOutputInputGain >= 32.04f)
						{
							setupInterface.SetDspSwi("Swi_Gain1", "NodFilAR");
							headphoneOutputGainCorrection = CorrectionFactorMinus01dB;
						}
						else
						{
							setupInterface.SetDspSwi("Swi_Gain1", "NodFilAL");
							headphoneOutputGainCorrection = CorrectionFactor0dB;
						}
						break;
					case HeadphoneOutputType.InputCWeighted:
						if (headphoneOutputInputGain >= 32.04f)
						{
							setupInterface.SetDspSwi("Swi_Gain1", "NodFilCR");
							headphoneOutputGainCorrection = CorrectionFactorMinus01dB;
						}
						else
						{
							setupInterface.SetDspSwi("Swi_Gain1", "NodFilCL");
							headphoneOutputGainCorrection = CorrectionFactor0dB;
						}
						break;
					case HeadphoneOutputType.InputZWeighted:
						if (headphoneOutputInputGain >= 32.04f)
						{
							setupInterface.SetDspSwi("Swi_Gain1", "NodFilLR");
							headphoneOutputGainCorrection = CorrectionFactorMinus01dB;
						}
						else
						{
							setupInterface.SetDspSwi("Swi_Gain1", "NodFilLL");
							headphoneOutputGainCorrection = CorrectionFactor0dB;
						}
						break;					
				}

				// The total gain is stage1·(1 + stage2). For example, a stored value of 10
				// (HeadphoneOutputInputGain 0) gives 10^(20/20) = 10, so stage1 = 10 and stage2
				// returns to the calibrated initial value. A stored value of 40 gives 10^(7.96/20)
				// ≈ 2.50, times 0.98855 ≈ 2.47, so stage1 = 3 and stage2 = (1 + initial)·0.823 −
				// 1.
				float CorrectedHeadphoneOutputInitialGain = headphoneOutputInitialGain2 + 1.0f;
				float StoredHeadphoneOutputGain;

				if (headphoneOutputInputGain >= 32.04f)
					StoredHeadphoneOutputGain = (float)Math.Pow(10.0, (headphoneOutputInputGain - 32.04f) / 20f) * headphoneOutputGainCorrection;
				else
					StoredHeadphoneOutputGain = (float)Math.Pow(10.0, (headphoneOutputInputGain + 10.0f) / 20f) * headphoneOutputGainCorrection;

				int stage1Gain = (int)Math.Ceiling(StoredHeadphoneOutputGain);
				// Keeps the divisor in the stage-2 formula at 1 or more; a positive stored gain
				// already rounds up to at least 1.
				if (stage1Gain < 1)
					stage1Gain = 1;

				float stage2Gain = CorrectedHeadphoneOutputInitialGain * StoredHeadphoneOutputGain / (float)stage1Gain - 1.0F;
				stage2Gain = stage2Gain * (float)Math.Pow(2.0, 23);
				setupInterface.SetDspPar("Par_Gain1", stage1Gain);
				setupInterface.SetDspPar("Par_GaiOR2", (int)stage2Gain);
			}
		}

		public HeadphoneOutputType HeadphoneOutput
		{
			get
			{
				return headphoneOutput;
			}
			set
			{
				// The routing and gains are reprogrammed first. DAC power is then chosen from the
				// combination of the headphone and AUX selections.
				headphoneOutput = value;
				SetHeadphoneOutputSelectorAndInputGain();
				//Check if DAC must be turned off
				if (headphoneOutput == HeadphoneOutputType.AnnotationsOnly && auxOutput == AUXOutputType.Off)
				{
					setupInterface.DACPower = TOnOff.EOn;
				}
				else
					setupInterface.DACPower = TOnOff.EOff;
			}
		}

		public bool HeadphoneAGC
		{
			get
			{
				return headphoneAGC;
			}
			set
			{
				// Switching AGC on or off reprograms the output from the same gain field, which
				// the two gain properties fill with differently shifted values.
				headphoneAGC = value;
				SetHeadphoneOutputSelectorAndInputGain();
			}
		}

		/// <summary>
		/// Current headphone input gain for AGC, range 10..65dB
		/// </summary>
		public float HeadphoneOutputInputGainAGC
		{
			get
			{
				return headphoneOutputInputGain;
			}
			set
			{
				headphoneOutputInputGain = value;
				SetHeadphoneOutputSelectorAndInputGain();
			}
		}

		/// <summary>
		/// Headphone socket input gain, range -40..30dB
		/// </summary>
		public float HeadphoneOutputInputGain
		{
			// For example, setting −40 stores −30 in the field, and the getter subtracts 10 again
			// to return −40.
			get
			{
				return headphoneOutputInputGain - 10.0f;
			}
			set
			{
				headphoneOutputInputGain = value + 10.0f;
				SetHeadphoneOutputSelectorAndInputGain();
			}
		}

		/// <summary>
		/// Headphone socket output gain for dB|v socket and annotation, -4.5..0dB in steps of 1.5dB
		/// </summary>
		public float HeadphoneOutputAnnotationGain
		{
			get
			{
				// Only on Type22x0 systems is the value read back from the AC97 master volume
				// register; elsewhere the last value written is returned. Dividing by 257 gives
				// the step count, each step being 1.5 dB: 771/257 = 3, which gives −4.5 dB.
				if (BKOperatingSystem.IsType22x0)
				{
					AC97InitDll(DEV_AUDIO);
					int data;
					AC97RegisterReadDll(MASTER_VOLUME_REG, out data, DEV_AUDIO);
					AC97DeinitDll(DEV_AUDIO);
					data = data / 257;
					headphoneOutputAnnotationGain = -(data * 1.5f);
				}
				return headphoneOutputAnnotationGain;
			}
			set
			{
				headphoneOutputAnnotationGain = value;
				if (BKOperatingSystem.IsType22x0)
				{
					// Converts dB into 1.5 dB steps and copies the count into both register bytes
					// by multiplying by 257 (0x101): −4.5 dB gives 3 steps, which gives 771
					// (0x0303). Fractions truncate (−2.0 gives 1 step), and Abs drops the sign.
					int gain = (int)(Math.Abs(value * 2.0f / 3.0f));
					gain *= 257;
					AC97InitDll(DEV_AUDIO);
					AC97RegisterWriteDll(MASTER_VOLUME_REG, gain, DEV_AUDIO);
					AC97DeinitDll(DEV_AUDIO);
				}
			}
		}

		/// <summary>
		/// First chooses the AUX routing and, for signal modes, the correction factor; then
		/// computes gains for the chosen mode. Off and the three weighted inputs use path 2 with
		/// the same integer/fractional split as the headphone output. LAF and DCVoltage use path 1
		/// with a fixed Par_Gain0 and a scaled path-1 gain.
		/// </summary>
		private void SetAuxOutputSelectorAndInputGain()
		{
			switch (auxOutput)
			{
				case AUXOutputType.Off:
					// The AuxOut flag is the inverse of the mode: Off sets EOn, and each active
					// mode sets EOff.
					setupInterface.AuxOut = TOnOff.EOn;
					setupInterface.SetDspSwi("Swi_AnaOL1", "NodZero");
					setupInterface.SetDspSwi("Swi_AnaOL2", "NodGain0");
					setupInterface.SetDspSwi("Swi_Gain0", "NodZero");
					auxOutputGainCorrection = CorrectionFactor0dB;
					break;
				case AUXOutputType.InputAWeighted:
					setupInterface.AuxOut = TOnOff.EOff;
					setupInterface.SetDspSwi("Swi_AnaOL1", "NodZero");
					setupInterface.SetDspSwi("Swi_AnaOL2", "NodGain0");
					if (auxOutputInputGain >= 32.04f)
					{
						setupInterface.SetDspSwi("Swi_Gain0", "NodFilAR");
						auxOutputGainCorrection = CorrectionFactorMinus01dB;
					}
					else
					{
						setupInterface.SetDspSwi("Swi_Gain0", "NodFilAL");
						auxOutputGainCorrection = CorrectionFactor0dB;
					}
					break;
				case AUXOutputType.InputCWeighted:
					setupInterface.AuxOut = TOnOff.EOff;
					setupInterface.SetDspSwi("Swi_AnaOL1", "NodZero");
					setupInterface.SetDspSwi("Swi_AnaOL2", "NodGain0");
					if (auxOutputInputGain >= 32.04f)
					{
						setupInterface.SetDspSwi("Swi_Gain0", "NodFilCR");
						auxOutputGainCorrection = CorrectionFactorMinus01dB;
					}
					else
					{
						setupInterface.SetDspSwi("Swi_Gain0", "NodFilCL");
						auxOutputGainCorrection = CorrectionFactor0dB;
					}
					break;
				case AUXOutputType.InputZWeighted:
					setupInterface.AuxOut = TOnOff.EOff;
					setupInterface.SetDspSwi("Swi_AnaOL1", "NodZero");
					setupInterface.SetDspSwi("Swi_AnaOL2", "NodGain0");
					if (auxOutputInputGain >= 32.04f)
					{
						setupInterface.SetDspSwi("Swi_Gain0", "NodFilLR");
						auxOutputGainCorrection = CorrectionFactorMinus01dB;
					}
					else
					{
						setupInterface.SetDspSwi("Swi_Gain0", "NodFilLL");
						auxOutputGainCorrection = CorrectionFactor0dB;
					}
					break;
				// LAF feeds Gain0 from the DC instantaneous FR1 node. auxOutputGainCorrection
				// keeps its last value, because the LAF and DCVoltage gain branches below do not
				// use it.
				case AUXOutputType.LAF:
					setupInterface.AuxOut = TOnOff.EOff;
					setupInterface.SetDspSwi("Swi_AnaOL1", "NodGain0");
					setupInterface.SetDspSwi("Swi_AnaOL2", "NodZero");
					setupInterface.SetDspSwi("Swi_Gain0", "NodDCInstFR1");
					break;
				case AUXOutputType.DCVoltage:
					setupInterface.AuxOut = TOnOff.EOff;
					setupInterface.SetDspSwi("Swi_AnaOL1", "NodGain0");
					setupInterface.SetDspSwi("Swi_AnaOL2", "NodZero");
					// Volts become hundredths, truncated toward zero: 5.555 V gives 555.
					int TruncatedValue = (int)(auxDCOutputLevel * 100);
					setupInterface.SetDspParArray("Par_Host", 0, TruncatedValue);
					setupInterface.SetDspSwi("Swi_Gain0", "NodHost0");
					break;
			}

			// The path-2 gain is handled as 1 plus a stored fraction, both when rebuilding the
			// calibrated value here and when writing the new one as gain − 1.
			float CorrectedInitialGain = auxOutputInitialGain2 + 1.0f;
			switch (auxOutput)
			{
				case AUXOutputType.Off:
				case AUXOutputType.InputAWeighted:
				case AUXOutputType.InputCWeighted:
				case AUXOutputType.InputZWeighted:
				{
					float CorrectedOutputGain;
					// Same split as the headphone output, but AUXOutputInputGain has no +10 shift
					// stored. So a property value of 0 gives 10^(10/20) ≈ 3.16, which gives Gain0
					// = 4 and stage 2 = (1 + initial)·0.79 − 1.
					if (auxOutputInputGain >= 32.04f)
						CorrectedOutputGain = (float)Math.Pow(10.0, (auxOutputInputGain - 32.04f) / 20f) * auxOutputGainCorrection;
					else
						CorrectedOutputGain = (float)Math.Pow(10.0, (auxOutputInputGain + 10.0f) / 20f) * auxOutputGainCorrection;
					int Gain0 = (int)Math.Ceiling(CorrectedOutputGain);
					if (Gain0 < 1)
						Gain0 = 1;
					setupInterface.SetDspPar("Par_Gain0", Gain0);
					float CorrectedAux2Gain = CorrectedInitialGain * CorrectedOutputGain / (float)Gain0 - 1.0F;
					CorrectedAux2Gain = CorrectedAux2Gain * (float)Math.Pow(2.0, 23);
					setupInterface.SetDspPar("Par_GaiOL2", (int)CorrectedAux2Gain);
					float AuxOffset = auxOutputInitialOffset;
					AuxOffset = AuxOffset * (float)Math.Pow(2.0, 23);
					setupInterface.SetDspPar("Par_OfsOL", (int)AuxOffset);
					break;
				}
				case AUXOutputType.LAF:
				{
					// Fixed Gain0 of 2 and a path-1 gain of 0.732715 times the calibrated one. The
					// offset adds DBCorrection·375.15 times the calibrated path-1 gain, so the
					// written offset changes whenever calibration changes DBCorrection.
					int Gain0 = 2;
					setupInterface.SetDspPar("Par_Gain0", Gain0);
					float Aux1Gain = 0.732715f * auxOutputInitialGain1;
					Aux1Gain = Aux1Gain * (float)Math.Pow(2.0, 23);
					setupInterface.SetDspPar("Par_GaiOL1", (int)Aux1Gain);
					float AuxOffset = auxOutputInitialOffset;
					AuxOffset = AuxOffset * (float)Math.Pow(2.0, 23);
					AuxOffset += DBCorrection * 375.15f * auxOutputInitialGain1;
					setupInterface.SetDspPar("Par_OfsOL", (int)AuxOffset);
					break;
				}
				case AUXOutputType.DCVoltage:
				{
					// Fixed Gain0 of 376 and a path-1 gain of 0.997739 times the calibrated one.
					// The offset is the calibrated offset alone, scaled by 2^23.
					int Gain0 = 376;
					setupInterface.SetDspPar("Par_Gain0", Gain0);
					float Aux1Gain = 0.997739f * auxOutputInitialGain1;
					Aux1Gain = Aux1Gain * (float)Math.Pow(2.0, 23);
					setupInterface.SetDspPar("Par_GaiOL1", (int)Aux1Gain);
					float AuxOffset = auxOutputInitialOffset;
					AuxOffset = AuxOffset * (float)Math.Pow(2.0, 23);
					setupInterface.SetDspPar("Par_OfsOL", (int)AuxOffset);
					break;
				}
			}
		}

		public AUXOutputType AUXOutput
		{
			get
			{
				return auxOutput;
			}
			set
			{
				// As with HeadphoneOutput, the output is reprogrammed before DAC power is set from
				// both selections.
				auxOutput = value;
				SetAuxOutputSelectorAndInputGain();
				//Check if DAC must be turned off
				if (headphoneOutput == HeadphoneOutputType.AnnotationsOnly && auxOutput == AUXOutputType.Off)
				{
					setupInterface.DACPower = TOnOff.EOn;
				}
				else
					setupInterface.DACPower = TOnOff.EOff;
			}
		}

		/// <summary>
		/// AUX socket input gain, range -40..30dB
		/// </summary>
		public float AUXOutputInputGain
		{
			get
			{
				return auxOutputInputGain;
			}
			set
			{
				// Stored as given, then compared with 32.04 and offset by +10 inside
				// SetAuxOutputSelectorAndInputGain.
				auxOutputInputGain = value;
				SetAuxOutputSelectorAndInputGain();
			}
		}

		/// <summary>
		/// AUX DC output voltage level, range 0..10V
		/// </summary>
		public float AUXDCOutputLevel
		{
			get
			{
				return auxDCOutputLevel;
			}
			set
			{
				// The whole AUX setup is rerun; Par_Host[0] is written only when the mode is
				// DCVoltage.
				auxDCOutputLevel = value;
				SetAuxOutputSelectorAndInputGain();
			}
		}

		public float FullScaleLevel
		{
			get
			{
				// The wrapper reports hundredths for stackChannel, so 14000 reads as 140.0.
				int val;
				setupInterface.GetFullScale(stackChannel, out val);
				return (float)val / 100;
			}
		}

		public float MaxInputLevel
		{
			get
			{
				int val;
				setupInterface.GetFSReadOut(stackChannel, out val);
				return (float)val / 100;
			}
		}

		public float MaxSoundRecordingLevel
		{
			get
			{
				// Returns 256/Par_GaiSOR times 10 raised to a level in hundredths of a dB divided
				// by 2000 (20·100). Levels from 100 to 140 dB use one exponent; the others
				// subtract a further 4214 hundredths. At Max140dB the gain is 256, so the first
				// factor is 1.
				int conSndOR = 0;
				setupInterface.GetDspPar("Par_GaiSOR", out conSndOR);

				bool SoundOutRangeAdjusted6dBHigher = false;
				switch (maxRecordingLevel)
				{
					case MaxRecordingLevel.Max140dB:
					case MaxRecordingLevel.Max130dB:
					case MaxRecordingLevel.Max120dB:
					case MaxRecordingLevel.Max110dB:
					case MaxRecordingLevel.Max100dB:
						SoundOutRangeAdjusted6dBHigher = true;
						break;
					default:
						SoundOutRangeAdjusted6dBHigher = false;
						break;
				}

				int fs;
				setupInterface.GetFullScale(stackChannel, out fs);
				if (SoundOutRangeAdjusted6dBHigher)
					return 256.0f / conSndOR * (float)Math.Pow(10, (fs + 301 - 9398) / 2000.0f);
				else
					return 256.0f / conSndOR * (float)Math.Pow(10, (fs + 301 - 4214 - 9398) / 2000.0f);
			}
		}

		public bool SoundRecordingAGC
		{
			get
			{
				return soundRecordingAGC;
			}
			set
			{
				// On: Par_GaiSOR is fixed at 256 and Swi_SndOR goes through AGC1, fed by the
				// weighted filter pair. Off: the stored MaxRecordingLevel is reapplied, which
				// restores its gain and filter routing.
				soundRecordingAGC = value;
				if (soundRecordingAGC)
				{
					String highFilter = "NodFilLL";
					String lowFilter = "NodFilLR";
					switch (soundRecordingFreqWeight)
					{
						case FreqWeight.A:
							highFilter = "NodFilAL";
							lowFilter = "NodFilAR";
							break;
						case FreqWeight.C:
							highFilter = "NodFilCL";
							lowFilter = "NodFilCR";
							break;
						case FreqWeight.Z:
							highFilter = "NodFilLL";
							lowFilter = "NodFilLR";
							break;
					}

					setupInterface.SetDspPar("Par_GaiSOR", 256);
					setupInterface.SetDspSwi("Swi_AGC1H", highFilter);
					setupInterface.SetDspSwi("Swi_AGC1L", lowFilter);
					setupInterface.SetDspSwi("Swi_SndOR", "NodAGC1");
				}
				else
					MaxRecordingLevel = maxRecordingLevel;
			}
		}

		public FreqWeight SoundRecordingFreqWeight
		{
			get
			{
				return soundRecordingFreqWeight;
			}
			set
			{
				// Rerunning the AGC setter applies the new weighting in both AGC and fixed-level
				// modes.
				soundRecordingFreqWeight = value;
				SoundRecordingAGC = soundRecordingAGC;
			}
		}
		#endregion

		/// <summary>
		/// Gets/Sets the No of CPB bands in DSP. 11, 28 or 35.
		/// </summary>
		public DSPCpbBandwidth DSPProgram
		{
			get	{ return dspProg; }
			set
			{
				// Acts only on a change. It saves the wrapper settings, loads the program binary
				// and names the splitter's simulator file, reads the band layout and raises the
				// event, restores the settings, sets the individual pre-time, reloads the command
				// bits, and applies Hz5 for normal programs or Hz01 for extended-low ones.
				if (dspProg != value)
				{
					THpfFrequency hpf = THpfFrequency.Hz5;
					dspProg = value;

					// Settings are stored before Load and recalled after the new program's band
					// constants have been read.
					setupInterface.StoreSettings();
					switch (dspProg)
					{
						case DSPCpbBandwidth.Octaves:
							setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72221.BIN";
							splitter.SimulatorFileName = dspProgramPath + "BZ72221.SIM";
							splitter.WriteToSimulatorFile = true;
							hpf = THpfFrequency.Hz5;
							break;
						case DSPCpbBandwidth.ExtendedLowOctaves:
							setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72222.BIN";
							splitter.SimulatorFileName = dspProgramPath + "BZ72222.SIM";
							splitter.WriteToSimulatorFile = true;
							hpf = THpfFrequency.Hz01;
							break;
						case DSPCpbBandwidth.ThirdOctaves:
							setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72223.BIN";
							splitter.SimulatorFileName = dspProgramPath + "BZ72223.SIM";
							splitter.WriteToSimulatorFile = true;
							hpf = THpfFrequency.Hz5;
							break;
						case DSPCpbBandwidth.ExtendedLowThirdOctaves:
							setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72224.BIN";
							splitter.SimulatorFileName = dspProgramPath + "BZ72224.SIM";
							splitter.WriteToSimulatorFile = true;
							hpf = THpfFrequency.Hz01;
							break;
					}

					// Band constants are read from the newly loaded program before RecallSettings
					// runs.
					setupInterface.GetDspCon("ConOktFirstIdx", out firstBandIndex);
					setupInterface.GetDspCon("ConOktNIdx", out noOfBands);
					setupInterface.GetDspCon("ConOktBW", out bandwidth);
					setupInterface.GetDspCon("ConOktBase", out octaveBase);

					OnCPBBandsChanged(firstBandIndex, noOfBands, bandwidth, octaveBase);

					setupInterface.RecallSettings();

					switch (dspProg)
					{
						case DSPCpbBandwidth.ThirdOctaves:
						case DSPCpbBandwidth.Octaves:
							setupInterface.SetDspParArray("Par_TiPre", (int)TPreTimes.PreTimeIndividual, (int)(1.00 * 100));
							break;
						case DSPCpbBandwidth.ExtendedLowOctaves:
						case DSPCpbBandwidth.ExtendedLowThirdOctaves:
							setupInterface.SetDspParArray("Par_TiPre", (int)TPreTimes.PreTimeIndividual, (int)(2.00 * 100));
							break;
					}
					
					//Update these as they have changed
					setupInterface.GetDspCon("ConMStop", out dspStop);
					setupInterface.GetDspCon("ConMPause", out dspPause);
					setupInterface.GetDspCon("ConMRMSReset", out rmsReset);
					
					// The HighPassFilter setter does nothing when hpf equals the current filter.
					// For example, Octaves to ThirdOctaves keeps Hz5 and sends no HPF call here.
					HighPassFilter = hpf;
				}
			}
		}

		public MicrophoneType MicrophoneType
		{
			get	{ return microphoneType; }
			set
			{
				// Any change among these three properties reselects the whole correction table and
				// resends the digital HPF.
				if (microphoneType != value)
				{
					microphoneType = value;
					SetMicrophoneCorrection();
				}
			}
		}

		public SoundField SoundField
		{
			get	{ return soundField; }
			set
			{
				if (soundField != value)
				{
					soundField = value;
					SetMicrophoneCorrection();
				}
			}
		}

		public WindScreenCorrection WindScreenCorrection
		{
			get	{ return windScreenCorrection; }
			set
			{
				if (windScreenCorrection != value)
				{
					windScreenCorrection = value;
					SetMicrophoneCorrection();
				}
			}
		}

		public bool WindScreenDetected
		{
			get 
			{
				// True only when the wrapper reports the UA1650 windscreen on Ch1, whatever
				// stackChannel is.
				return TWindScreen.UA1650 == setupInterface.GetWindScreen(TChannels.Ch1); 
			}
		}

		private void SetMicCorr(IMicCorrections mc)
		{
			// Writes each coefficient i to both the left and right Par_TFil arrays. The table's
			// HPF values are only cached here and reach the DSP when SetDigitalHighPassFilter
			// runs.
			for (int i = 0; i < mc.Length(); i++)
			{
				setupInterface.SetDspParArray("Par_TFilL", i, mc.MicCorr(i));
				setupInterface.SetDspParArray("Par_TFilR", i, mc.MicCorr(i));
			}
			normalHighPassFilter = mc.HPFnormal;
			extendedHighPassFilter = mc.HPFextended;
		}

		//Implements microphone corrections over internal microphones also sound recording filters for 
		//for free field and diffuse field
		private void SetMicrophoneCorrection()
		{
			// The table is chosen by microphone, then windscreen, then sound field. Combinations
			// without a case, such as M4191 with UA1404 or M49520 without UA1679, write no table
			// and keep the previous coefficients and HPF values. Unknown uses one table for every
			// windscreen and field.
			switch (microphoneType)
			{
				case MicrophoneType.Unknown:
					SetMicCorr(new MicCorrUnspecified());
					break;
				case MicrophoneType.M4189:
					switch (windScreenCorrection)
					{
						case WindScreenCorrection.NoCorrection:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4189FreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4189DiffuseField());
									break;
							}
							break;
						case WindScreenCorrection.UA1650:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4189WindscreenFreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4189WindscreenDiffuseField());
									break;
							}
							break;
						case WindScreenCorrection.UA1404:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4189OutDoor0DegreesFreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4189OutDoorDiffuseField());
									break;
							}
							break;
					}
					break;
				case MicrophoneType.M4191:
					switch (windScreenCorrection)
					{
						case WindScreenCorrection.NoCorrection:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4191FreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4191DiffuseField());
									break;
							}
							break;
						case WindScreenCorrection.UA1650:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4191WindscreenFreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4191WindscreenDiffuseField());
									break;
							}
							break;
					}
					break;
				case MicrophoneType.M4193:
					switch (windScreenCorrection)
					{
						case WindScreenCorrection.NoCorrection:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4193FreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4193DiffuseField());
									break;
							}
							break;
						case WindScreenCorrection.UA1650:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4193WindscreenFreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4193WindscreenDiffuseField());
									break;
							}
							break;
					}
					break;
				case MicrophoneType.M49520:
					switch (windScreenCorrection)
					{
						case WindScreenCorrection.UA1679:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4952Deg0FreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4952Deg0DiffuseField());
									break;
							}
							break;
					}
					break;
				case MicrophoneType.M495290:
					switch (windScreenCorrection)
					{
						case WindScreenCorrection.UA1679:
							switch (soundField)
							{
								case SoundField.FreeField:
									SetMicCorr(new MicCorr4952Deg90FreeField());
									break;
								case SoundField.DifuseField:
									SetMicCorr(new MicCorr4952Deg90DiffuseField());
									break;
							}
							break;
					}
					break;
			}
			
			//Check if HighPassFilter needed for the current input
			SetDigitalHighPassFilter();
		}

		public float Sensitivity
		{
			get	
			{
				int sens;
				setupInterface.GetCalibrationRelTodBV(stackChannel,out sens);
				return (float)sens / 100;
			}
			set
			{
				// Hundredths are stored in a short, so only −327.68 to 327.67 fit; −26.5 becomes
				// −2650.
				short val =(short)(value*100);

				//Set both chanels to be sure after calibration.
				// Do the same in DLL
				setupInterface.SetCalibrationRelTodBV(TChannels.Ch1,val);
				setupInterface.SetCalibrationRelTodBV(TChannels.Ch2,val);

				//SetAuxOutputSelectorAndInputGain depends on DBCorrection which depends on calibration
				SetAuxOutputSelectorAndInputGain();
				SetHeadphoneOutputSelectorAndInputGain();
			}
		}

		public short DBCorrection
		{
			get
			{
				int dBcorrection;
				// Read for stackChannel on each access and narrowed to short.
				setupInterface.GetdBCorrection(stackChannel, out dBcorrection);
				return (short)dBcorrection;
			}
		}

		public bool TestSignal
		{
			set
			{
				// True also sets the generator amplitude to 1.0; false changes only Loopback.
				if (value)
				{
					Loopback = true;
					GeneratorAmplitude = 1.0f;
				}
				else
					Loopback = false;
			}
		}

		public TGain InputGain
		{
			get	
			{ 
				TGain gain; 
				// Gets and sets the gain of stackChannel only.
				setupInterface.GetGain(stackChannel, out gain);
				return gain;
			}
			set
			{
				setupInterface.SetGain(stackChannel,value);
			}
		}

		public bool Loopback
		{
			set	{}
		}

		public float GeneratorAmplitude
		{
			set
			{
				int val;

				val = Conversions.GainVoltsToFraction(value);
				setupInterface.SetDspPar("Par_GenGC",val);
			}
		}

		public float GeneratorFrequency
		{
			set
			{
				int val;

				val = Conversions.FrequencyToFraction(value);
				setupInterface.SetDspPar("Par_GenF",val);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Suppresses finalization and then releases. Dispose(bool) does the same wrapper
			// shutdown whether called here or from the finalizer.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		~FrontendControl()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				// Checking the disposed flag under lock makes repeated Dispose calls, or a
				// finalizer after Dispose, do nothing.
				if (!disposed)
				{
					setupInterface.StopWaitForNewData();
					setupInterface.KillSetup();
					disposed = true;
				}
			}
		}

		#endregion

		public int NoOfBands
		{
			get { return noOfBands; }
		}
		public int FirstBandIndex
		{
			get { return firstBandIndex; }
		}
		public int Bandwidth
		{
			get { return bandwidth; }
		}
		public int OctaveBase
		{
			get { return octaveBase; }
		}
		
		public event CPBBandsChanged OnCPBBandsChangedEvent;
		/// <summary>
		/// DSPProgram calls this right after reading the band constants into the fields.
		/// </summary>
		public void OnCPBBandsChanged(int firstBandIndex, int noOfbands, int bandwidth, int octaveBase)
		{
			if (OnCPBBandsChangedEvent != null)
				OnCPBBandsChangedEvent(firstBandIndex, noOfBands, bandwidth, octaveBase);
		}
		
		public bool CalibrationSignal
		{
			get { return false; }
			// Acts only when the wrapper reports a simulator: true loads the CALIB variant of the
			// current program's binary, false loads the normal binary. It only swaps the binary.
			// The getter always returns false.
			set
			{
				if (setupInterface.Simulator())
				{
					if (value)
					{
						switch (dspProg)
						{
							case DSPCpbBandwidth.Octaves:
								setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72221CALIB.BIN";
								break;
							case DSPCpbBandwidth.ExtendedLowOctaves:
								setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72222CALIB.BIN";
								break;
							case DSPCpbBandwidth.ThirdOctaves:
								setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72223CALIB.BIN";
								break;
							case DSPCpbBandwidth.ExtendedLowThirdOctaves:
								setupInterface.Load = dspProgramPath + @"BasicEnv\BZ72224CALIB.BIN";
								break;
						}
					}
					else
					{
						switch (dspProg)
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
					}
				}
			}
		}

		#region Sound recording

		/// <summary>
		/// Opens sound file, performed on PC
		/// </summary>
		/// <param name="fileName">file name to be opened</param>
		/// <returns>zero if operation is successful otherwise, error code</returns>
		public int OpenSoundFile(string fileName)
		{
			return setupInterface.OpenSoundFile(fileName);
		}

		/// <summary>
		/// Closes sound file and adds header information into file 
		/// </summary>
		/// <param name="ChunkName">Name of info chunk type to be added to file</param>
		/// <param name="Chunk">Info chunk consisting of headers blocks</param>
		/// <param name="ChunkLength">Length of info chunk</param>
		/// <returns>zero if operation is successful otherwise, error code</returns>
		public int CloseSoundFile(string ChunkName, byte[] Chunk, int ChunkLength)
		{
			return setupInterface.CloseSoundFile(ChunkName, Chunk, ChunkLength);
		}

		/// <summary>
		/// Reads sound data from DSP and writes them into files
		/// </summary>
		/// <param name="StartTime">start time of the file</param>
		/// <param name="StopTime">stop time of the file</param>
		/// <returns>zero if operation is successful otherwise, error code</returns>
		public int WriteToSoundFile(ref long StartTime, ref long StopTime)
		{
			return setupInterface.WriteToSoundFile(ref StartTime, ref StopTime);
		}

		/// <summary>
		///  In case peak sound level is that high that consumes entire period for wav-file
		///  writing; this method is used to flush storage when situation is over and all
		///  data has been written
		/// </summary>
		/// <returns>zero if operation is successful otherwise, error code</returns>
		public int FlushSoundFile()
		{
			return setupInterface.FlushSoundFile();
		}

		/// <summary>
		///  Gets the start and stop times of the sound data currently held in the buffer
		/// </summary>
		/// <returns>zero if operation is successful otherwise, error code</returns>
		public int GetSoundBufferLimits(out long StartTime, out long StopTime)
		{
			return setupInterface.GetSoundBufferLimits(out StartTime, out StopTime);
		}

		public FrontendSettings.SoundRecording SoundEnable
		{
			get
			{
				FrontendSettings.SoundRecording SoundEnabled = FrontendSettings.SoundRecording.Off;

				// Mono and Stereo both report On.
				switch (sound)
				{
					case TSound.Disabled:
						SoundEnabled = FrontendSettings.SoundRecording.Off;
						break;
					case TSound.Mono:
						SoundEnabled = FrontendSettings.SoundRecording.On;
						break;
					case TSound.Stereo:
						SoundEnabled = FrontendSettings.SoundRecording.On;
						break;
				}
				return SoundEnabled;
			}
			set
			{
				// On always selects mono. An unlisted value leaves sound unchanged but still sends
				// it. StartMeasurement and PauseMeasurement read this field to set or clear the
				// sound bit.
				FrontendSettings.SoundRecording state = value; 
				switch (state)
				{
					case FrontendSettings.SoundRecording.On:
						sound = TSound.Mono;
						break;
					case FrontendSettings.SoundRecording.Off:
						sound = TSound.Disabled;
						break;
				}
				setupInterface.Sound = sound;
			}
		}

        public SoundSampleFrequency SoundSampleFreq
		{
			get
			{
				SoundSampleFrequency SoundSampleFreq = SoundSampleFrequency.SF8kHz;

				// Maps one-to-one between the public and wrapper enums; the getter falls back to
				// SF8kHz for any other wrapper value.
				switch (soundSampleFrequency)
				{
					case TSoundSampleFrequency.SF8kHz:
						SoundSampleFreq = SoundSampleFrequency.SF8kHz;
						break;
					case TSoundSampleFrequency.SF16kHz:
						SoundSampleFreq = SoundSampleFrequency.SF16kHz;
						break;
					case TSoundSampleFrequency.SF24kHz:
						SoundSampleFreq = SoundSampleFrequency.SF24kHz;
						break;
					case TSoundSampleFrequency.SF48kHz:
						SoundSampleFreq = SoundSampleFrequency.SF48kHz;
						break;
				}
				return SoundSampleFreq;
			}
			set
			{
                SoundSampleFrequency freq = value;
				switch (freq)
				{
					case SoundSampleFrequency.SF8kHz:
						soundSampleFrequency = TSoundSampleFrequency.SF8kHz;
						break;
					case SoundSampleFrequency.SF16kHz:
						soundSampleFrequency = TSoundSampleFrequency.SF16kHz;
						break;
					case SoundSampleFrequency.SF24kHz:
						soundSampleFrequency = TSoundSampleFrequency.SF24kHz;
						break;
					case SoundSampleFrequency.SF48kHz:
						soundSampleFrequency = TSoundSampleFrequency.SF48kHz;
						break;
				}
				// Sent even when the value was not recognised; the previous frequency is then sent
				// again.
				setupInterface.SoundSampleFrequency = soundSampleFrequency;
			}
		}

		public MaxRecordingLevel MaxRecordingLevel
		{
			get
			{
				return maxRecordingLevel;
			}
			set
			{
				maxRecordingLevel = value;
				// While AGC is on only the level is stored; turning AGC off reapplies it. Levels
				// from 100 to 140 dB use the left-side (…L) filter node and 50 to 90 dB the
				// right-side node. Within each group each 10 dB step multiplies Par_GaiSOR by
				// about 3.16: 256, 810, 2560, and 640, 2024, 6401.
				if (!soundRecordingAGC)
				{
					String highFilter = "NodFilLL";
					String lowFilter = "NodFilLR";
					switch (soundRecordingFreqWeight)
					{
						case FreqWeight.A:
							highFilter = "NodFilAL";
							lowFilter = "NodFilAR";
							break;
						case FreqWeight.C:
							highFilter = "NodFilCL";
							lowFilter = "NodFilCR";
							break;
						case FreqWeight.Z:
							highFilter = "NodFilLL";
							lowFilter = "NodFilLR";
							break;
					}

					switch (maxRecordingLevel)
					{
						case MaxRecordingLevel.Max140dB:
							setupInterface.SetDspPar("Par_GaiSOR", 256);
							setupInterface.SetDspSwi("Swi_SndOR", highFilter);
							break;
						case MaxRecordingLevel.Max130dB:
							setupInterface.SetDspPar("Par_GaiSOR", 810);
							setupInterface.SetDspSwi("Swi_SndOR", highFilter);
							break;
						case MaxRecordingLevel.Max120dB:
							setupInterface.SetDspPar("Par_GaiSOR", 2560);
							setupInterface.SetDspSwi("Swi_SndOR", highFilter);
							break;
						case MaxRecordingLevel.Max110dB:
							setupInterface.SetDspPar("Par_GaiSOR", 8095);
							setupInterface.SetDspSwi("Swi_SndOR", highFilter);
							break;
						case MaxRecordingLevel.Max100dB:
							setupInterface.SetDspPar("Par_GaiSOR", 25600);
							setupInterface.SetDspSwi("Swi_SndOR", highFilter);
							break;
						case MaxRecordingLevel.Max90dB:
							setupInterface.SetDspPar("Par_GaiSOR", 640);
							setupInterface.SetDspSwi("Swi_SndOR", lowFilter);
							break;
						case MaxRecordingLevel.Max80dB:
							setupInterface.SetDspPar("Par_GaiSOR", 2024);
							setupInterface.SetDspSwi("Swi_SndOR", lowFilter);
							break;
						case MaxRecordingLevel.Max70dB:
							setupInterface.SetDspPar("Par_GaiSOR", 6401);
							setupInterface.SetDspSwi("Swi_SndOR", lowFilter);
							break;
						case MaxRecordingLevel.Max60dB:
							setupInterface.SetDspPar("Par_GaiSOR", 20241);
							setupInterface.SetDspSwi("Swi_SndOR", lowFilter);
							break;
						case MaxRecordingLevel.Max50dB:
							setupInterface.SetDspPar("Par_GaiSOR", 64009);
							setupInterface.SetDspSwi("Swi_SndOR", lowFilter);
							break;
					}
				}
			}
		}
		#endregion

		#region Matronen

		public bool MatronEnable
		{
			get	
			{ 
				// Inverted flag, as with the LED and the switch: EOff on the wrapper means true
				// here.
				return TOnOff.EOff == setupInterface.MatronEnable;
			}
			set
			{
				if (value == true)
					setupInterface.MatronEnable = TOnOff.EOff;
				else
					setupInterface.MatronEnable = TOnOff.EOn;
			}
		}

		public bool MatronLed
		{
			set
			{
				if (value == true)
					setupInterface.MatronLed = TOnOff.EOff;
				else
					setupInterface.MatronLed = TOnOff.EOn;
			}
		}
		
		public bool MatronSwitch
		{
			get
			{
				return TOnOff.EOff == setupInterface.MatronSwitch;
			}
		}

		public void WaitForMatronSwitch()
		{
			setupInterface.WaitForMatronSwitch();
		}

		public void StopWaitForMatronSwitch()
		{
			setupInterface.StopWaitForMatronSwitch();
		}

		public bool MatronSupported
		{
			get{ return setupInterface.MatronSupported;}
		}

		#endregion

		public bool ExternalTriggerEnable
		{
			get
			{
				// EOff on TachoEnable means the external trigger is enabled; the setter writes the
				// same inversion.
				if (setupInterface.TachoEnable == TOnOff.EOff) return true;
				return false;
			}
			set
			{
				if (value == true)
				{
					setupInterface.TachoEnable = TOnOff.EOff;
					// On-level and Hystheresis is fixed, but
					setupInterface.TachoHysteresisInt = 1;	//Must be set with this order
					setupInterface.TachoTrigLevelInt = 2;	//to trig above set-up level.
				}
				else 
					setupInterface.TachoEnable = TOnOff.EOn;
			}
		}

		public bool ExternalTrigger
		{
			get { return setupInterface.TachoResult; }
		}

		private int SelectSoundMask
		{
			get
			{
				// Chosen by soundChannel, which stays LowerChannel in this class, so this returns
				// MSndOR.
				return soundChannel == SoundChannel.UpperChannel ? MSndOL : MSndOR;
			}
		}
	}
}
