/*
 * Runs an FFT analysis measurement. The constructor creates an FFT splitter, gets a hardware or
 * simulator setup interface, links outputs, settings and splitter to each other, then programs DSP
 * parameters, switches and calibration in a fixed order. Initialize subscribes the splitter and
 * measurement events once, however often it is called. Start and Reset queue measurement inputs
 * under a lock on this instance. Sound-file closing adds the current RPM text to the final chunk,
 * and SetDBCorrection rewrites the FFT calibration parameter whenever a channel correction
 * changes.
 */
using System;
using System.Threading;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	public class FrontendFFT : FrontendBase
	{
		/// <summary>
		/// 137 holds the bits of LInst_F_Mask (1) and LInst_S_Mask (8) plus 128; LMin_Mask and
		/// LMax_Mask are this value shifted left by one and two.
		/// </summary>
		internal const int LInst_Mask = 137;

		internal const int LInst_F_Mask = 1;

		internal const int LInst_S_Mask = 8;

		internal const int LMin_Mask = 274;

		internal const int LMax_Mask = 548;

		internal const int Leq_Mask = 64;

		internal const int Lim_Mask = 1024;

		internal const int LPeak_Mask = 2048;

		internal const int Overload_Mask = 4096;

		internal const int ShortLeq_Mask = 8192;

		internal const int ShortLPeak_Mask = 16384;

		internal const int ShortOverload_Mask = 32768;

		internal const int LInstCPB_F_Mask = 65536;

		internal const int LMinCPB_F_Mask = 131072;

		internal const int LMaxCPB_F_Mask = 262144;

		internal const int LInstCPB_S_Mask = 524288;

		internal const int LMinCPB_S_Mask = 1048576;

		internal const int LMaxCPB_S_Mask = 2097152;

		internal const int LeqCPB_Mask = 4194304;

		internal const int Header_Mask = 8388608;

		internal const int FFTEa_Mask = 65536;

		internal const int FFTTriggerEa_Mask = 4096;

		private const int InstRPM_Mask = 2048;

		private int fftEnabled;

		/// <summary>
		/// Bit values read from DSP constants in the constructor; the window and
		/// exponential-averaging bits are ORed into Par_FFTMode.
		/// </summary>
		private int fftWinEnabled;

		private int fftExpAvg;

		private bool disposed;

		/// <summary>
		/// Keeps Initialize from subscribing event handlers twice.
		/// </summary>
		private bool initialize = true;

		public mS CurrentState
		{
			get
			{
				return currentMeasurementState;
			}
		}

		public FrontendFFT(string name, bool Instrument2270)
			: base(name, Instrument2270)
		{
			try
			{
				Splitter = new SplitterFFT();
				// A new wrapper is made when none exists, and always under the simulator,
				// replacing any existing one.
				if (SetupInterface == null || Hardware.FrontendWrapperFactory.RunningSimulator)
				{
					SetupInterface = PRIROLOR.BasicEnv.Hardware.FrontendWrapperFactory.CreateFFTWrapper();
				}
				// The cross-links are set before Settings.InitSetup, which uses the splitter and
				// setup interface given here.
				Outputs.Frontend = this;
				Outputs.Splitter = Splitter;
				Settings.Frontend = this;
				Settings.Splitter = Splitter;
				Settings.SetupInterface = SetupInterface;
				Splitter.SetupInterface = SetupInterface;
				Splitter.Frontend = this;
				Settings.InitSetup();
				((SettingsFFT)Settings).DSPProgram = DSPCpbBandwidth.FFTAnalyzer;
				SetupInterface.ReadDataMode = TReadDataMode.Mode16Bites;
				// These DSP constants are read into inherited fields that later run and reset
				// control relies on.
				SetupInterface.GetDspCon("ConMStop", out dspStop);
				SetupInterface.GetDspCon("ConMPause", out dspPause);
				SetupInterface.GetDspCon("ConMRMSReset", out rmsReset);
				SetupInterface.GetDspCon("ConMGPSync", out GPSync);
				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch1, 12000);
				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch2, 12000);
				SetupInterface.Stack(TChannels.Ch1);
				SetupInterface.SetDspParArray("Par_TiPre", 2, 100);
				SetupInterface.SetDspParArray("Par_TiPre", 3, ms1000);
				SetupInterface.SetDspPar("Par_TiPreFFT", ms1000);
				SetupInterface.SetDspParArray("Par_MeSET", 2, 8429705);
				SetupInterface.SetDspParArray("Par_MeSET", 3, 16129910);
				SetupInterface.SetDspPar("Par_MeL1", 8425472);
				SetupInterface.SetDspPar("Par_MeL2", 8390656);
				SetupInterface.SetDspPar("Par_MeR1", 8400895);
				SetupInterface.SetDspPar("Par_MeR2", 8398847);
				SetupInterface.SetDspPar("Par_MePau", 9018029);
				SetupInterface.GetDspCon("ConMSndOL", out MSndOL);
				SetupInterface.GetDspCon("ConMSndOR", out MSndOR);
				SetupInterface.SetDspSwi("Swi_SndOL", "NodFilLL");
				SetupInterface.SetDspSwi("Swi_SndOR", "NodFilLR");
				SetupInterface.SetDspSwi("Swi_TrIn", "NodFilLL");
				SetupInterface.SetDspSwi("Swi_FFTInH", "NodFilLL");
				SetupInterface.SetDspSwi("Swi_FFTInL", "NodFilLR");
				SetupInterface.GetDspPar("Par_ResLim", out ParResLim);
				SetupInterface.GetDspPar("Par_SOLim", out ParSOLim);
				SetupInterface.SetDspSwi("Swi_WFilL", "NodAnaIL");
				SetupInterface.SetDspSwi("Swi_WFilR", "NodAnaIR");
				((SettingsFFT)Settings).Stacked = true;
				((SettingsFFT)Settings).BroadBandFreqWeight = BroadBandFreqWeight.ZZ;
				// The current mode is read back first, so the OR keeps its existing bits and adds
				// the window and averaging bits.
				SetupInterface.GetDspPar("Par_FFTMode", out DSPMode);
				SetupInterface.GetDspCon("ConFFTEa", out fftEnabled);
				SetupInterface.GetDspCon("ConFFTExp", out fftExpAvg);
				SetupInterface.GetDspCon("ConFFTWinEa", out fftWinEnabled);
				SetupInterface.SetDspPar("Par_FFTMode", DSPMode | fftWinEnabled | fftExpAvg);
				((SettingsFFT)Settings).FFTEnabled = true;
				SetupInterface.SetDspPar("Par_FFTBlcPre", 1);
				int val = 0;
				// Same formula SetDBCorrection uses when WindowType is 0: a correction of 0 gives
				// 602 × 256 = 154112.
				val = (base.GetDBCorrection(Settings.StackChannel) + 602) * 256;
				SetupInterface.SetDspPar("Par_FFTCalRes", val);
				((SettingsFFT)Settings).DoInternalCalibration();
				SetupInterface.DACPower = TOnOff.EOn;
			}
			catch
			{
				// Releases the splitter created at the start of construction, then throws a
				// general Exception in place of whatever failed.
				Splitter.Dispose();
				throw new Exception("A non-CLS-compliant exception occurred when attempting to instantiate a 2270 Frontend control object.");
			}
		}

		/// <summary>
		/// After the base constants, four FFT-specific DSP constants are copied into the splitter.
		/// </summary>
		internal override void UpdateDspConst()
		{
			base.UpdateDspConst();
			SetupInterface.GetDspCon("ConHeFoTaFlaTac", out int val);
			((SplitterFFT)Splitter).ConHeFoTaFlaTac = val;
			SetupInterface.GetDspCon("ConFFTDIV", out val);
			((SplitterFFT)Splitter).ConFFTDIV = val;
			SetupInterface.GetDspCon("ConHeFoTaFlaSig", out val);
			((SplitterFFT)Splitter).ConHeFoTaFlaSig = val;
			SetupInterface.GetDspCon("ConHeFoTaTrg", out val);
			((SplitterFFT)Splitter).ConHeFoTaTrg = val;
		}

		/// <summary>
		/// base.Initialize runs on every call; subscriptions, output and settings initialization,
		/// and the data-event signal happen only on the first.
		/// </summary>
		public override void Initialize()
		{
			lock (this)
			{
				base.Initialize();
				if (!initialize)
				{
					return;
				}
				Splitter.OnRunning += SplitterRunning;
				Splitter.OnBusy += SplitterBusy;
				Splitter.OnStopFooter += OnStopFooter;
				measurementChanged += executeCommand;
				Outputs.Initialize();
				Settings.Initialize();
				Splitter.OnTimer3Header += OnHeader;
				Splitter.OnTimer3Footer += FooterSlow;
				Splitter.OnTimerFFTHeader += OnHeader;
				Splitter.OnTimerFFTFooter += FooterFFT;
				Splitter.OnTimer2Header += OnHeader;
				Splitter.OnTimer2Footer += FooterTimer2;
				Splitter.OnBufferOverrun += BufferOverrunInFrontend;
				((EventWaitHandle)Splitter.getDataEvent).Set();
				initialize = false;
			}
		}

		/// <summary>
		/// The measurement is stopped before the input and recording defaults are applied.
		/// </summary>
		public override void DefaultSettings()
		{
			base.DefaultSettings();
			StopMeasurement();
			Settings.TransducerFamily = FamilyEnum.Microphone;
			Settings.SetInput(TInputSignal.Microphone, InputEnum.TopSocket);
			Settings.MicrophoneType = MicrophoneType.M4189;
			Settings.PolVoltage = PolVolt.V0;
			Settings.SoundField = SoundField.DifuseField;
			Settings.WindScreenCorrection = WindScreenCorrection.NoCorrection;
			Settings.HighPassFilter = THpfFrequency.DC;
			Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
			Settings.MaxRecordingLevel = MaxRecordingLevel.Max90dB;
			Settings.SoundRecordingAGC = false;
			Settings.SoundRecordingFreqWeight = FreqWeight.Z;
		}

		internal override void InitializeSettings()
		{
			Settings = new SettingsFFT();
		}

		internal override void InitializeOutputs()
		{
			Outputs = new OutputsFFT();
		}

		/// <summary>
		/// Unlike the logging frontends, no log counters are cleared here, only the preset-time
		/// state.
		/// </summary>
		public override void Start()
		{
			bool mustWait = false;
			lock (this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				mustWait = NewMeasurementInput(msI.start);
			}
			if (mustWait)
			{
				WaitDone();
			}
		}

		public override void Reset()
		{
			lock (this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				ResetMeasurement();
				OnMeasurementChanged(measurementDescState.resetDesc);
			}
		}

		/// <summary>
		/// The RPM setting is written as text into Chunk at offset ChunkLength, followed by a zero
		/// byte, and the new length goes to the setup interface. For example, RPM 1500 with
		/// ChunkLength 20 fills bytes 20–23, puts 0 at 24, and passes 25. Chunk must have room for
		/// these bytes.
		/// </summary>
		public override int CloseSoundFile(string ChunkName, byte[] Chunk, int ChunkLength)
		{
			int ix;
			int result;
			lock (this)
			{
				ix = StringToBytes(((SettingsFFT)Settings).RPM.ToString(), ref Chunk, ChunkLength);
				result = SetupInterface.CloseSoundFile(ChunkName, Chunk, ix);
			}
			return result;
		}

		public override int AppendChunk(string ChunkName, byte[] Chunk, int ChunkLength)
		{
			int result;
			lock (this)
			{
				result = SetupInterface.AppendChunk(ChunkName, Chunk, ChunkLength);
			}
			return result;
		}

		/// <summary>
		/// Each character is cut to its low byte, and a zero terminator is added. Returns the index
		/// just past that terminator.
		/// </summary>
		private int StringToBytes(string str, ref byte[] bytes, int index)
		{
			if (bytes == null)
			{
				bytes = new byte[str.Length + 1];
			}
			for (int i = 0; i < str.Length; i++)
			{
				bytes[index++] = (byte)str[i];
			}
			bytes[index++] = 0;
			return index;
		}

		~FrontendFFT()
		{
			Dispose(disposing: false);
		}

		public override void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(disposing: true);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}

		/// <summary>
		/// The calibration sent to the DSP is (correction + offset) × 256, with the offset 602 only
		/// when WindowType is 0. A correction of 100 gives 179712 then, and 25600 otherwise. In
		/// triggered mode the internal trigger level is applied again after the change.
		/// </summary>
		internal override void SetDBCorrection(TChannels Ch, short value)
		{
			int windowOffset = 0;
			if (((SettingsFFT)Settings).WindowType == 0)
			{
				windowOffset = 602;
			}
			dBCorrection[(int)Ch] = value;
			SetupInterface.SetDspPar("Par_FFTCalRes", (value + windowOffset) * 256);
			if (((SettingsFFT)Settings).MeasurementMode == (short)MeasMode.Triggered)
			{
				((SettingsFFT)Settings).SetLevel(((SettingsFFT)Settings).InternalTriggerLevel, set: true);
			}
		}

		internal override short GetDBCorrection(TChannels Ch)
		{
			return dBCorrection[(int)Ch];
		}
	}
}
