/*
 * Stands in for frontend hardware by replaying 16-bit DSP output words read from a .SIM file into
 * memory. Changing the line count or the input type through SetDspPar or SetInput builds a file
 * name and loads it through the Load setter, which rewinds the read window. A consumer calls
 * WaitForNewData to have the next frame located in the buffer and its length reported, then drains
 * that frame with ReadDspResult. Both methods share index, endIndex and the DSP state under
 * lock(this). A state change requested through Par_Mode is written into the status bytes of the
 * buffered blocks only after a frame has been fully read, and most hardware settings are just
 * stored and echoed back.
 */
namespace PRIROLOR.BasicEnv.Hardware
{
	using System;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.IO;

	using PRIROLOR.Platform.Hardware;
	using PRIROLOR.Platform.Utility;

	internal sealed class FrontendFFTSimulator : IFrontendWrapper
	{
		#region Type definitions
		/// <summary>
		/// Matched against the low 7 bits of a block's first word; the word after it carries the
		/// status byte that UpdateStateInBuffer rewrites.
		/// </summary>
		private enum MeasIds : int
		{
			FFTHeader = 0x79,
			Header = 0x7C,
			Footer = 0x7D
		}

		/// <summary>
		/// Written into the low byte of block status words, so each value fits in one byte.
		/// </summary>
		private enum DSPState : int
		{
			Running = 0,
			Paused = 1,
			Stopped = 2
		}

		// FFT mode bits
		private const int AVG_MODE_BIT = 1;
		/// <summary>
		/// Single-bit flags (1, 2, 4, 8, 16) handed out by GetDspCon; no two share a bit, so they
		/// can be ORed together.
		/// </summary>
		private const int FFTEA_MODE_BIT = 1 << 1;
		private const int WINEA_MODE_BIT = 1 << 2;
		private const int FFTTrExt_MODE_BIT = 1 << 3;
		private const int ConMTrTacNeg_MODE_BIT = 1 << 4;

		// DSP constants
		private const int octaveBase = 2;
		/// <summary>
		/// Bits of the Par_Mode value tested in SetDspPar: bit 0 means stop and bit 1 means pause,
		/// and stop wins when both are set.
		/// </summary>
		private const int dspStop = 1;
		private const int dspPause = 2;
		private const int rmsReset = 16;

		#endregion

		#region Field defintions

		private TuLanSelector ulanSelect;
		private float tachoTrigLevel;
		private float tachoHysteresis;

		/// <summary>
		/// Whole simulation file as 16-bit words; every read position below indexes into it.
		/// </summary>
		private short[] dataBuffer;

		/// <summary>
		/// Start of the current frame in dataBuffer; the words from index up to endIndex are what
		/// ReadDspResult still has to hand out.
		/// </summary>
		private int index;
		private int endIndex;
		/// <summary>
		/// Set when Par_Mode switches to stop and cleared once WaitForNewData has exposed the
		/// closing two words, so the stop block goes out once per stop.
		/// </summary>
		private bool sendStop;

		/// <summary>
		/// Masked status byte of the footer that closed the last frame; ReadDspResult tests its
		/// 0x80 bit before it applies a pending state change.
		/// </summary>
		private int footerTimer;

		/// <summary>
		/// Number of words in dataBuffer, which is the file length in bytes divided by 2.
		/// </summary>
		private int totalLength;
		/// <summary>
		/// Sticky abort flag set by StopWaitForNewData; no member here clears it, so every later
		/// WaitForNewData reports failure.
		/// </summary>
		private bool failed;
		private TSound soundMode;
		private TSoundSampleFrequency soundSampleFrequency;
		private WavFile wavFile;

		/// <summary>
		/// Counts WaitForNewData calls between sleeps and drops back to 0 at each sleep.
		/// </summary>
		private int fastTimerCount;

		#endregion
		
		#region DllImports
		[DllImport("CoreDll.dll")]
		private static extern void NKDbgPrintfW( string s );
		[DllImport("CoreDll.dll")]
		private static extern bool IsBadReadPtr(IntPtr lp, uint ucb); 
		[DllImport("CoreDll.dll")]
		private static extern bool IsBadWritePtr(IntPtr lp, uint ucb); 
		#endregion

		#region Initialization and simulation

		private int dspMeasurementMode = 1;
		private int oldNumberOfLines;
		/// <summary>
		/// True when the last frame located by WaitForNewData was an FFT frame; ReadDspResult uses
		/// it to decide whether a pending state change may be applied.
		/// </summary>
		private bool bFFTDataRead;
		private int par_GaiSOR;
		private float phaseCorrection;

		private string dSPProgram = "calib.bin";
		private string dspFileName = "calib.sim";
		/// <summary>
		/// Prefix that LoadDspProgram puts before the BasicEnv folder; InitSetup sets it, so it
		/// needs its own trailing separator.
		/// </summary>
		private string pathForFile = "";
		private string dspFile = "";

		// Hardware settings
		private TOnOff dACPower = TOnOff.EOff;
		private TOnOff ulanPower = TOnOff.EOff;
		private TOnOff tachoEnable = TOnOff.EOff;
		private TOnOff tachoPullUp = TOnOff.EOff;
		private TOnOff tachoLED = TOnOff.EOff;

		/// <summary>
		/// Per-channel settings are indexed by (int)TChannels, so each array holds NoOfChannels
		/// (two) entries.
		/// </summary>
		private TInputSignal[] input = new TInputSignal[ (int)TChannels.NoOfChannels ] { TInputSignal.Microphone, TInputSignal.Direct } ;
		private TOnOff cic = TOnOff.EOff;
		private THpfFrequency[] hpf = new THpfFrequency[ (int)TChannels.NoOfChannels ] { THpfFrequency.Hz01, THpfFrequency.Hz01 } ;
		private TOnOff[] chCross = new TOnOff[ (int)TChannels.NoOfChannels ] { TOnOff.EOff, TOnOff.EOff } ;
		private TGain[] gain = new TGain[ (int)TChannels.NoOfChannels ] { TGain.Gain0dB, TGain.Gain0dB } ;
		private TOnOff polVolt = TOnOff.EOff;
		private TOnOff auxOut = TOnOff.EOff;
		private TWindScreen[] windScreen = new TWindScreen[ 2 ];


		// Calibration settings
		private int[] calibrationRelTodBV = new int[] { 12000, 12000 };
		/// <summary>
		/// SetCalibrationRelTodBV recomputes all three of these derived arrays from the calibration
		/// value and the constant corrections below.
		/// </summary>
		private int[] fullScale = new int[] { 14000, 14000 };
		private int[] fsReadOut = new int[] { 13870, 13870 };
		private int[] dbCorrection = new int[] { 14301, 14301 };
		private int fsdCorrection = 214;
		private int rangeCorrection = 2000;
		private int readOutCorrection = -130;
		private int dbValueCorrection = 301;

		// Calibration signal settings:
		private int firstBandIndex = 4;
		private int noOfBands = 11;
		private int bandwidth = 1;

		// Measurement ststus
		private int dspMode = 1;
		/// <summary>
		/// dspState is what the buffer currently reports and newdspState is the requested state;
		/// the request is applied only at a frame boundary in ReadDspResult or from the stopped
		/// branch of WaitForNewData.
		/// </summary>
		private DSPState dspState = DSPState.Stopped;
		private DSPState newdspState = DSPState.Stopped;

		// Timer setting
		private int timer0 = 1000;
		private int timer1 = 1000;
		private int timer2 = 1000;
		private int timer3 = 1000;
		/// <summary>
		/// Smallest Par_TiPre value seen so far; it only ever decreases.
		/// </summary>
		private int fastTimer = 1000;
		private TOnOff[] chPower = new TOnOff[ (int)TChannels.NoOfChannels ] { TOnOff.EOff, TOnOff.EOff } ;
		private TOnOff aDCPower = TOnOff.EOff;
		/// <summary>
		/// Together with sleepTime this paces WaitForNewData, which sleeps sleepTime milliseconds
		/// on every noOfFastTimer-th call.
		/// </summary>
		private int noOfFastTimer = 0x1;
		private int sleepTime = 100;
		private int defaultSleepTime = 100;
		private int frequencySpan = 20000;
		/// <summary>
		/// Input type of the loaded file, shared by both channels; SetInput and Par_InputSignalType
		/// compare against it before they reload.
		/// </summary>
		private TInputSignal oldInputSignalType = TInputSignal.Microphone;
		private float centerFrequency = 10000.0f;

		// "ATP"
		private AutoResetEvent matronSwitchEvent = new AutoResetEvent( false );
		private TOnOff matronSwitch = TOnOff.EOff;
		private TOnOff matronEnable = TOnOff.EOff;

		public FrontendFFTSimulator()
		{
		}

		public bool Simulator()
		{
			return true;
		}

		public void Suspend()
		{
		}
		public void Resume()
		{
		}

		public TOnOff MatronEnable	{ get{ return matronEnable; } set{ matronEnable = value; } }	
		public TOnOff MatronLed
		{
			set
			{
			}
		}

		/// <summary>
		/// Setting the switch always signals the event, even when the value is unchanged, and wakes
		/// one thread in WaitForMatronSwitch.
		/// </summary>
		public TOnOff MatronSwitch
		{
			set
			{
				matronSwitch = value;
				matronSwitchEvent.Set();
			}
			get
			{
				return matronSwitch;
			}
		}
	
		/// <summary>
		/// Blocks until MatronSwitch is set or until StopWaitForMatronSwitch or KillSetup is
		/// called.
		/// </summary>
		public void WaitForMatronSwitch()
		{
			matronSwitchEvent.WaitOne();
		}

		public bool MatronSupported
		{
			get
			{
				return true;
			}
		}

		public void StopWaitForMatronSwitch()
		{
			matronSwitchEvent.Set();
		}

		#endregion

		/// <summary>
		/// Both fields take the same string; pathForFile later prefixes every file name built in
		/// LoadDspProgram.
		/// </summary>
		public void InitSetup( string DSPName )
		{
			// Default
			dSPProgram = DSPName;
			pathForFile = DSPName;
		}
		/// <summary>
		/// Releases a thread blocked in WaitForMatronSwitch.
		/// </summary>
		public void KillSetup()
		{
			matronSwitchEvent.Set();
		}

		/// <summary>
		/// Setting loads a file into memory; getting returns the name last set.
		/// </summary>
		public string Load
		{
			set
			{
				lock(this)
				{
					dSPProgram = value;

					// String.Replace is case-sensitive, so "..._400.BIN" becomes "..._400.SIM"
					// while a lowercase "calib.bin" is opened unchanged.
					dspFileName = dSPProgram.Replace("BIN", "SIM");
					// FileShare.None makes the open fail if another handle holds the file; a
					// missing file throws here and leaves dataBuffer as it was.
					BinaryReader br = new BinaryReader( new FileStream( dspFileName, FileMode.Open, FileAccess.Read, FileShare.None) );
					totalLength = (int)br.BaseStream.Length;
					// Integer division drops an odd trailing byte, so a 1001-byte file yields 500
					// words.
					totalLength /= sizeof(short);
					dataBuffer = new short[totalLength];
					long ttt = totalLength;
					int tt = 0;
					// Reads the whole file into memory; index and endIndex restart at the top.
					while(ttt > 0)
					{
						dataBuffer[tt++] = br.ReadInt16();
						ttt--;
					}
					br.Close();
					index = 0;
					endIndex = 0;
				}
			}
			get
			{
				lock(this)
				{
					return dSPProgram;
				}
			}
		}

		public void StoreSettings()
		{
		}

		public void RecallSettings()
		{
		}

		public void ClearDSPVariable()
		{
		}

		public void DoInternalCalibration()
		{
		}

		/// <summary>
		/// Example: Value 12000 gives fullScale 12000+214+2000 = 14214, fsReadOut 14214-130 = 14084
		/// and dbCorrection 14214+301 = 14515.
		/// </summary>
		public void SetCalibrationRelTodBV( TChannels Ch, int Value )
		{
			calibrationRelTodBV[(int)Ch] = Value;
			fullScale[(int)Ch] = Value + fsdCorrection + rangeCorrection;
			fsReadOut[(int)Ch] = Value + fsdCorrection + readOutCorrection + rangeCorrection;
			dbCorrection[(int)Ch] = Value + fsdCorrection + rangeCorrection + dbValueCorrection;
		}
		public void GetCalibrationRelTodBV( TChannels Ch, out int Value )
		{
			Value = calibrationRelTodBV[(int)Ch];
		}
		public void GetFullScale( TChannels Ch, out int Value )
		{
			Value = fullScale[(int)Ch];
		}
		public void GetFSReadOut( TChannels Ch, out int Value )
		{
			Value = fsReadOut[(int)Ch];
		}
		public void GetdBCorrection( TChannels Ch, out int Value )
		{
			Value = dbCorrection[(int)Ch];
		}
		public void Stack( TChannels Ch )
		{
		}
		public void UnStack()
		{
		}

		/// <summary>
		/// Unknown names leave Value at 0.
		/// </summary>
		public void GetDspCon( string ConstName, out int Value )
		{
			lock(this)
			{
				Value = 0;
				switch( ConstName )
				{
					case "ConOktFirstIdx":				Value = firstBandIndex;		break;
					case "ConOktNIdx":					Value = noOfBands;			break;
					case "ConOktBW":					Value = bandwidth;			break;
					case "ConOktBase":					Value = octaveBase;	break;
					case "ConMStop":					Value = dspStop;			break;
					case "ConMPause":					Value = dspPause;			break;
					case "ConMRMSReset":				Value = rmsReset;			break;
					// dspMeasurementMode is set only by its initializer, so this returns 1.
					case "Par_FFTMode":					Value = dspMeasurementMode;	break;
					case "ConFFTExp":					Value = AVG_MODE_BIT;		break;
					case "ConFFTEa":					Value = FFTEA_MODE_BIT;		break;
					case "ConFFTWinEa":					Value = WINEA_MODE_BIT;		break;
					case "ConFFTTrExt":					Value = FFTTrExt_MODE_BIT;		break;
					case "ConMTrTacNeg":				Value = ConMTrTacNeg_MODE_BIT;		break;
				}
			}
		}
		/// <summary>
		/// Each recognized name is checked on its own; unknown names are ignored without error.
		/// </summary>
		public void SetDspPar( string ParameterName, int Value )
		{
			lock(this)
			{
				// Acts only on a change, so repeating the current mode neither changes state nor
				// re-sends the stop block; because dspMode starts at 1, a first Par_Mode of 1 does
				// nothing.
				if( ParameterName == "Par_Mode" && dspMode != Value )
				{
					dspMode = Value;
					// Example: 2 gives Paused and 0 gives Running, while 3 first picks Paused and
					// the stop test below then overrides it with Stopped.
					if( (dspMode & dspPause) == dspPause )
						newdspState = DSPState.Paused;
					else
						newdspState = DSPState.Running;
					if( (dspMode & dspStop) == dspStop )
					{
						newdspState = DSPState.Stopped;
						sendStop = true;
					}
				}
				if( ParameterName == "Par_FreqSpan" )
				{
					frequencySpan = Value;
				}
				if( ParameterName == "Par_FFTL2N" )
				{
					int tmp = Value;
					// Exponents 7 to 13 become 100·2^(n-7) lines, so 9 becomes 400; any other
					// value is taken as the line count itself.
					switch( Value )
					{
						case 13: tmp = 6400; break;
						case 12: tmp = 3200; break;
						case 11: tmp = 1600; break;
						case 10: tmp = 800; break;
						case 9: tmp = 400; break;
						case 8: tmp = 200; break;
						case 7: tmp = 100; break;
					}
					// Reloads only when the line count changes, and the file chosen also depends
					// on the current input type; Load takes lock(this) again, which works because
					// Monitor locks are reentrant.
					if( oldNumberOfLines != tmp )
						LoadDspProgram( tmp, oldInputSignalType );
					oldNumberOfLines = tmp;
				}

				if( ParameterName == "Par_InputSignalType" )
				{
					// The new type is passed before oldInputSignalType is updated, so the loaded
					// file matches the new type.
					if( oldInputSignalType != (TInputSignal)Value )
						LoadDspProgram( oldNumberOfLines, (TInputSignal)Value );

					oldInputSignalType = (TInputSignal)Value;
				}
	
				if( ParameterName == "Par_GaiSOR" )
				{
					par_GaiSOR = Value;
				}
			}

		}

		/// <summary>
		/// Unknown names return 0.
		/// </summary>
		public void GetDspPar( string ParameterName, out int Value )
		{
			Value = 0;
			lock(this)
			{
				if( ParameterName == "Par_Mode" )
					Value = dspMode;
				else if( ParameterName == "Par_FFTMode" )
					Value = dspMeasurementMode;
				else if( ParameterName == "Par_GaiSOR" )
				{
					Value = par_GaiSOR;
				}
			}

		}

		public void SetDspParReal( string ParameterName, float Value )
		{
			lock(this)
			{
				if( ParameterName == "Par_CenterFrequency" )
				{
					centerFrequency = Value;
				}
			}
		}

		/// <summary>
		/// Always reports 0, whatever SetDspParReal stored.
		/// </summary>
		public void GetDspParReal( string ParameterName, out float Value )
		{
			Value = 0f;
		}

		public void SetDspParArray( string ParameterName, int Index, int Value )
		{
			lock(this)
			{
				if( ParameterName == "Par_TiPre" )
				{
					if(Index == 0) timer0 = Value;
					if(Index == 1) timer1 = Value;
					if(Index == 2) timer2 = Value;
					if(Index == 3) timer3 = Value;

					// Example: starting from 1000, Value 25 makes fastTimer 25, noOfFastTimer
					// 100/25 = 4 and sleepTime 100, so WaitForNewData sleeps 100 ms on every
					// fourth call; a Value of 0 makes the division below throw
					// DivideByZeroException.
					if( Value < fastTimer ) fastTimer = Value;
					noOfFastTimer = defaultSleepTime / fastTimer;
					// Example: Value 250 gives 100/250 = 0, so WaitForNewData instead sleeps 250
					// ms on every call.
					if( noOfFastTimer == 0 )
					{
						noOfFastTimer = 1;	// Does not waste CPU time.
						sleepTime = fastTimer;
					}
					else
					{
						sleepTime = defaultSleepTime;
					}
				}
			}
		}
		public void GetDspParArray( string ParameterName, int Index, out int Value )
		{
			Value = 0;
		}

		public void SetDspSwi( string SwitchName, string Value )
		{
		}

		public void GetDspSwi( string SwitchName, out string Value )
		{
			Value = "";
		}

		public void DspCvr(string CommandVectorName)
		{
		}

		public void DspCvr(string CommandVectorName, int data )
		{ 
		}

		public void ReadDspResult(byte[] Buffer, ref int Length )
		{
			if ( true )
			{
				throw(new NotImplementedException("ReadDspResult byte buffer"));
			}
		}

		/// <summary>
		/// Returns up to the requested number of 16-bit words from the simulated DSP buffer
		/// </summary>
		public void ReadDspResult( short[] Buffer, ref int Length )
		{
			// Example: with index 4 and endIndex 10, a Length of 100 returns 6 words and leaves
			// index at 10, while a Length of 4 returns 4 words and leaves index at 8; Buffer is
			// always filled from position 0.
			lock(this)
			{
				int i, j;

				// Calculate how many 16-bit words are available.
				int rest = endIndex - index;

				// More data than requested?
				if( rest > 0 )
				{
					if( Length >= rest )
					{
						// Return all data and prepare read next frame
						Length = rest;
						for(j = 0; j < rest; j++)
						{
							Buffer[j] = dataBuffer[index+j];
						}
						index = endIndex;
					}
					else
					{
						// Only return the requested amount of data
						rest = Length;
						for(j = 0; j < rest; j++)
						{
							Buffer[j] = dataBuffer[index+j];
						}
						index += rest;
					}
				}
				else
				{
					Length = 0;
				}


				// A pending state change is applied only once the current frame is fully consumed,
				// so a frame is never rewritten while it is partly read.
				if( newdspState != dspState &&  index == endIndex )
				{
					// It's save to change the state. All Indexes are correct and the data is read.
					// The flag fftdata indicates if the program is in auto or manual mode.
					// If the user is waiting for a new frame, call updateStateInBuffer.
					// otherwise the measurement is stopped and the delay parameter is skipped.
					if( (footerTimer & 0x80) == 0x80 || bFFTDataRead )
					{	// User is waiting for a new frame, must do this.
						// The 0x80 bit of footerTimer is bit 15 of the closing footer's status
						// word. UpdateStateInBuffer also resets index and endIndex to 0, so the
						// next frame is searched from the top.
						dspState = newdspState;
						UpdateStateInBuffer();
					}
				}

				// Just to avoid some problems. Not 100% safe but normally not used...
				if( index + 2 >= totalLength )
				{
					// After the stop block (the last two words) has been read, index equals
					// totalLength, so reading starts over from the top.
					index = 0;
					endIndex = 0;
				}
			}
		}

		/// <summary>
		/// Walks the buffer as word pairs, an id word followed by a status word, and writes
		/// dspState into the status byte of every header, footer and FFT header before rewinding
		/// the read window. A Header occupies four words, so two more are skipped.
		/// </summary>
		private void UpdateStateInBuffer()
		{
			// Iterate search all the header blocks

			for( int i = 0; i < (totalLength - 2); i+=2 )
			{
				// Only the low 7 bits are compared, so an id word with bit 7 set still matches.
				MeasIds st = (MeasIds)((int)(dataBuffer[i] ) & 0x7F);

				// Update measurement sattus
				if( st == MeasIds.Header || st == MeasIds.Footer || st == MeasIds.FFTHeader )
				{
					// Keeps the high byte and replaces the low byte; for example, 0x1200 with
					// dspState Stopped (2) becomes 0x1202.
					dataBuffer[i+1] = (short)((dataBuffer[i+1] & ~(0xFF)) | (ushort)dspState);
					if( st == MeasIds.Header )
						i+=2;
				}
			}

			// Init to approved length
			index = 0;
			endIndex = 0;
		}

		public void TransparentData( string SendBuf, out string RecvBuf )
		{
			RecvBuf = "";
			// Not implemented in this version...
		}

		public void I2CWrite(byte[] Buffer, int Length)
		{
		}

		public void I2CRead(int ReadAddress, byte[] Buffer, int Length)
		{
		}

		public void SetSetttlingTime(int Value)
		{
		}

		public void GetSetttlingTime(out int Value)
		{
			Value = 0;
		}

		public void SettlingReady(out bool Value)
		{
			Value = true;
		}

		public void SetChPower(TChannels Ch, TOnOff Value)
		{
			chPower[(int)Ch] = Value;
		}
		public void GetChPower(TChannels Ch, out TOnOff Value)
		{
			Value = chPower[(int)Ch];
		}

		public TOnOff ADCPower
		{
			get{ return aDCPower; }
			set{ aDCPower = value; }
		}

		public TOnOff DACPower
		{
			get{ return dACPower; }
			set{ dACPower = value; }
		}
		public TOnOff uLanPower
		{
			get{ return ulanPower; }
			set{ ulanPower = value; }
		}
		public TOnOff TachoEnable
		{
			get{ return tachoEnable; }
			set{ tachoEnable = value; }
		}
		/// <summary>
		/// The reload depends only on the shared oldInputSignalType, not on Ch, so changing either
		/// channel's type switches the one loaded file.
		/// </summary>
		public void SetInput(TChannels Ch, TInputSignal Value)
		{
			input[(int)Ch] = Value;
			if(oldInputSignalType != Value)
				LoadDspProgram( oldNumberOfLines, Value );

			oldInputSignalType = Value;
		}
		public void GetInput(TChannels Ch, out TInputSignal Value)
		{
			Value = input[(int)Ch];
		}
		public void SetCIC(TChannels Ch, TOnOff Value)
		{
			// CIC is one shared value, and Ch is ignored.
			cic = Value;
		}
		public void GetCIC(TChannels Ch, out TOnOff Value)
		{
			Value = cic;
		}
		public void SetHpf(TChannels Ch, THpfFrequency Value)
		{
			hpf[(int)Ch] = Value;
		}
		public void GetHpf(TChannels Ch, out THpfFrequency Value)
		{
			Value = hpf[(int)Ch];
		}
		public void SetChCross(TChannels Ch, TOnOff Value)
		{
			chCross[(int)Ch] = Value;
		}
		public void GetChCross(TChannels Ch, out TOnOff Value)
		{
			Value = chCross[(int)Ch];
		}
		public void SetGain(TChannels Ch, TGain Value)
		{
			gain[(int)Ch] = Value;
		}
		public void GetGain(TChannels Ch, out TGain Value)
		{
			Value = gain[(int)Ch];
		}
		public TOnOff PolVolt
		{
			get{ return polVolt; }
			set{ polVolt = value; }
		}
		public TuLanSelector uLanSelect
		{
			get{ return ulanSelect; }
			set{ ulanSelect = value; }
		}
		public void GetCCLError(out bool Value)
		{
			Value = false;
		}
		public TOnOff AuxOut
		{
			get{ return auxOut; }
			set{ auxOut = value; }
		}
		public float TachoTrigLevel
		{
			get
			{
				return tachoTrigLevel;
			}
			set
			{
				// Values are accepted only while TachoEnable is EOff; any other TachoEnable value
				// makes the setter throw.
				if( tachoEnable == TOnOff.EOff )
				{
					// Stored value is kept as set, so reading it back gives the same level.
					tachoTrigLevel = value;
				}
				else
					throw new Exception("Cannot set tacho trig level. Enable tacho first");
			}
		}

		public float TachoHysteresis
		{
			get
			{
				return tachoHysteresis;
			}
			set
			{
				if( tachoEnable == TOnOff.EOff )
				{
					tachoHysteresis = value;
				}
				else
					throw new Exception("Cannot set tacho trig level. Enable tacho first");
			}
		}

		/// <summary>
		/// Scaled by 1000: setting 1500 stores 1.5f, and reading truncates toward zero, so a stored
		/// 1.2345f reads back as 1234.
		/// </summary>
		public int TachoTrigLevelInt 
		{
			get
			{
				return (int)(tachoTrigLevel * 1000);
			}
			set
			{
				if( tachoEnable == TOnOff.EOff )
				{
					tachoTrigLevel = (float)value / 1000.0f;
				}
				else
					throw new Exception("Cannot set tacho trig level. Enable tacho first");
			}
		}

		public int TachoHysteresisInt 
		{
			get
			{
				return (int)(tachoHysteresis * 1000);
			}
			set
			{
				if( tachoEnable == TOnOff.EOff )
				{
					tachoHysteresis = (float)value / 1000.0f;
				}
				else
					throw new Exception("Cannot set tacho trig level. Enable tacho first");
			}
		}

		// Tacho result
		public bool TachoResult							
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Halts the caller until data is available
		/// </summary>
		/// <param name="Length">Amount of data ready from host</param>
		/// <param name="Failed">Indicates if the caller should stop waiting</param>
		public void WaitForNewData( out int Length, out bool Failed )
		{
			// Pacing runs outside the lock, so ReadDspResult and the setters are not held up by
			// the sleep.
			fastTimerCount++;
			if( fastTimerCount >= noOfFastTimer)
			{
				Thread.Sleep( sleepTime );
				fastTimerCount = 0;
			}
			lock(this)
			{
				// After StopWaitForNewData, each call returns Length -1 with Failed true.
				Failed = failed;
				if( Failed )
				{
					Length = -1;
					return;
				}

				// While stopped, no frame is located. A pending start or pause is applied here,
				// which rewrites the buffer and returns Length 0, so the next call finds a frame.
				if( dspState == DSPState.Stopped )
				{
					if( newdspState != DSPState.Stopped)
					{
						dspState = newdspState;
						UpdateStateInBuffer();
						Length = 0;
						endIndex = 0;
					}
					else
					{
						// Don't care to continue if the state is stopped.
						Length = 0;

						// Send back the stopped event
						if( sendStop ) // Must only send it once!
						{
							// Exposes the last two words of the buffer as a 2-word frame; once
							// ReadDspResult consumes them, index reaches totalLength and wraps to
							// 0.
							index = totalLength-2;
							endIndex = totalLength;
							Length = 2;
							sendStop = false;
						}

					}
					return;
				}

				// Loop though all the data within the buffer. 

				// An FFT frame starts with the value 0xF9.
				if( dataBuffer[ index ] != 0xF9 )
				{
					byte cb;
					byte dState;
					byte fState;
					short control;
					int iIndex;

					// For a non-FFT frame, word pairs are scanned from index until footers have
					// cleared every bit of the first block's masked status byte.
					cb = (byte)dataBuffer[index];
					// Keeps bits 11 to 15 of the status word, which is its high byte masked with
					// 0xF8.
					dState = (byte)((dataBuffer[index+1]>>8) & 0xF8);
					control = dataBuffer[index+1];
					fState = dState;
					iIndex = index;
					// Example: if the first block's masked byte is 0x30, a footer with 0x10 leaves
					// 0x20 and the scan continues, and a later footer with 0x20 clears it, so
					// endIndex points just past that footer's pair; if nothing clears fState
					// before totalLength, endIndex keeps its previous value.
					while( iIndex < totalLength )
					{
						cb = (byte)dataBuffer[iIndex++];
						dState = (byte)((dataBuffer[iIndex]>>8) & 0xF8);
						control = dataBuffer[iIndex++];

						if( (cb & 0x7F) ==(byte)MeasIds.Header )
						{
							// Header blocks are four words long, so the two words beyond the
							// id/status pair are skipped.
							iIndex += 2;
						}
						else if( (cb & 0x7F) == (byte)MeasIds.Footer )
						{
							// End of valid frame
							fState &=  (byte)(~dState);
							if( fState == 0)
							{
								footerTimer = dState;
								endIndex = iIndex;
								break;
							}
						}
					}
					// Counts words from index through the closing footer pair.
					Length = endIndex-index;
					bFFTDataRead	= false;
				}
				else
				{
					int length;
					int j;
					// In an FFT frame, words index+2 and index+3 hold the payload word count as
					// low and high parts. Example: 0x90 and 0x01 give 0x190 = 400, so length is
					// 400·2 + 4 = 804 words and endIndex is index + 804.
					length = dataBuffer[index+3] << 8;
					j = dataBuffer[index+2];
					length |= j;
					length = (length << 1) + sizeof(short) + sizeof(short);
					Length = length;
					endIndex = index + length;

					// Stamps the current state into this frame's status byte before the frame is
					// read.
					dataBuffer[index+1] = (short)((dataBuffer[index+1] & ~(0xFF)) | (ushort)dspState);

					bFFTDataRead = true;
				}
			}
		}

		/// <summary>
		/// After this call, the next WaitForNewData returns -1 once its pacing sleep is done.
		/// </summary>
		public void StopWaitForNewData()
		{
			lock(this)
			{
				failed = true;
			}
		}

		private static void GetDSPStringLength( out int Length )
		{
			Length = 200;
		}

		public TSound Sound
		{
			set
			{
				soundMode = value;
			}
			get
			{
				return soundMode;
			}
		}

		public TSoundSampleFrequency SoundSampleFrequency
		{
			set
			{
				soundSampleFrequency = value;
			}
			get
			{
				return soundSampleFrequency;
			}
		}

		public TWindScreen GetWindScreen( TChannels Ch )
		{
			return windScreen[(int)Ch];
		}

		public void WriteDspSound(IntPtr Buffer, ref int Length)
		{
			Length = 0;
		}

		// Matron support
		public TReadDataMode ReadDataMode
		{
			set
			{
			}
			get
			{
				return TReadDataMode.Mode8Bites;
			}
		}

		/// <summary>
		/// The rate starts at 8000 and is scaled to 16000, 24000 or 48000; any other enum value
		/// keeps 8000. Exceptions from creating or opening the file are caught, and 0 is returned
		/// in every case.
		/// </summary>
		public int OpenSoundFile(string PathAndFileName)
		{
		    int	wavFileSampleRate = 8000;
			
			try
			{
				wavFile = new WavFile();

				switch(soundSampleFrequency)
				{
					case TSoundSampleFrequency.SF8kHz:
						break;
					case TSoundSampleFrequency.SF16kHz:
						wavFileSampleRate *= 2;
						break;
					case TSoundSampleFrequency.SF24kHz:
						wavFileSampleRate *= 3;
						break;
					case TSoundSampleFrequency.SF48kHz:
						wavFileSampleRate *= 6;
						break;
				}

				wavFile.SamplingFrequency	= wavFileSampleRate;
				wavFile.FileName			= PathAndFileName;
				wavFile.Channels			= PRIROLOR.Platform.Hardware.SoundCardMode.Mono;
				wavFile.Open();
			}
			catch{}
			return 0;
		}


		/// <summary>
		/// Cuts the span into 1000-unit blocks, and each block writes samples/8000 chunks of 8000
		/// zero words. Example: StartIndex 0 and StopIndex 2500 at 48 kHz give 2 blocks of 6 writes
		/// each, 12 writes in all. A span under 1000 writes nothing, and the ref arguments are left
		/// unchanged.
		/// </summary>
		public unsafe int WriteToSoundFile( ref long StartIndex, ref long StopIndex)
		{
			int	sampleFrequency = 8000;
			long blocks = (StopIndex - StartIndex)/1000;
			int samples = sampleFrequency;
		
			switch(this.soundSampleFrequency )
			{
				case TSoundSampleFrequency.SF8kHz:
					break;
				case TSoundSampleFrequency.SF16kHz:
					samples *= 2;
					break;
				case TSoundSampleFrequency.SF24kHz:
					samples *= 3;
					break;
				case TSoundSampleFrequency.SF48kHz:
					samples *= 6;
					break;
			}

			for( long i = 0; i < blocks; i++ )
			{
				// Create data...
				ushort[] dataBuf = new ushort[sampleFrequency];
				// fixed pins dataBuf so the raw pointer stays valid during Write; the new array is
				// zero-filled.
				fixed ( ushort* pArray = dataBuf )
				{
					int j = 0;
					while( j < samples )
					{
						wavFile.Write( (IntPtr)pArray, sampleFrequency );
						j += sampleFrequency;
					}
				}
			}

			return 0;
		}

		public int FlushSoundFile()
		{
			return 0;
		}

		public int GetSoundBufferLimits(	out long StartTime, 
			out long StopTime)
		{
			StartTime = 0;
			// Reports the widest range, from 0 to Int32.MaxValue.
			StopTime = Int32.MaxValue;

			return 0;
		}
		/// <summary>
		/// Writes each chunk byte widened to a ushort through wavFile's FileTools view, then closes
		/// the file; exceptions are caught and 0 is returned.
		/// </summary>
		public int CloseSoundFile(	string ChunkNames, 
			byte[] Chunk, 
			int ChunkLength)
		{
			try
			{
				for( int i = 0; i < ChunkLength; i++ )
					((FileTools)wavFile).Write( (ushort)Chunk[i] );

				wavFile.Close();
			}
			catch{}

			return 0;
		}

		/// <summary>
		/// Performs the same writes and the same close as CloseSoundFile.
		/// </summary>
		public int AppendChunk(	string ChunkNames, 
			byte[] Chunk, 
			int ChunkLength)
		{
			try
			{
				for( int i = 0; i < ChunkLength; i++ )
					((FileTools)wavFile).Write( (ushort)Chunk[i] );

				wavFile.Close();
			}
			catch{}

			return 0;
		}

		public void FlushSoundBuffer()
		{
		}

		public TOnOff TachoPullUp
		{
			get{ return tachoPullUp; }
			set{ tachoPullUp = value; }
		}
		public TOnOff TachoLED
		{
			get{ return tachoLED; }
			set{ tachoLED = value; }
		}
		public float PhaseCorrection
		{
			get
			{
				return phaseCorrection;
			}
		}

		/// <summary>
		/// Builds pathForFile + "BasicEnv\" + a base name with "_&lt;lines&gt;.BIN", adding "_acc"
		/// before ".BIN" for CCLD and Direct, and hands the result to Load, which opens the
		/// matching .SIM file. Any other input type keeps the previous dspFile, so that file is
		/// reloaded.
		/// </summary>
		private void LoadDspProgram(  int newNumberOfLines, TInputSignal newInputSignalType )
		{
			switch( newInputSignalType )
			{
				case TInputSignal.Microphone:
					dspFile = "BZ72221_" + newNumberOfLines + ".BIN";
					dspFile = pathForFile + @"BasicEnv\" + dspFile;

					break;
				case TInputSignal.CCLD:
				case TInputSignal.Direct:
					dspFile = "BZ72221_" + newNumberOfLines + "_acc.BIN";
					dspFile = pathForFile + @"BasicEnv\" + dspFile;

					break;
				default:

					break;
			}
			Load = dspFile; // Send to driver also
		}

		public bool TachoCCLDSupported
		{
			get{ return true; }
		}

		TSoundBitsPerSample soundBitsPerSample;
		public TSoundBitsPerSample SoundBitsPerSample
		{
			get{ return soundBitsPerSample; }
			set{ soundBitsPerSample = value; }
		}
	}
}
