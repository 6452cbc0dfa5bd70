/*
 * Sets up a DSP front end for sound-intensity measurement and routes its splitter events to this
 * object. The constructor connects Settings, Outputs and Splitter to one shared SetupInterface,
 * then programs summation times, result masks and channel routing into the DSP. The first
 * Initialize call subscribes the splitter and band-change handlers and announces the CPB band
 * axis; later calls only re-initialise the outputs and raise the band change again. BandsChanged
 * turns band data into an AxisDescriptor command. State changes are made under lock(this).
 */
using System;

using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application
{
	public class FrontendSI : FrontendBase
	{
		internal delegate void CPBBandsChanged(int firstBandIndex, int noOfBands, int bandWidth,                                        
			int octaveBase, int noOfBandsToReceive);
		
		internal event CPBBandsChanged OnCPBBandsChangedEvent;
        
		private const  int LPeak_Mask = 2048;
		/// <summary>
		/// 137 is 128 + 8 + 1, so it contains the bits of LInst_F_Mask (1) and LInst_S_Mask (8)
		/// plus bit 128.
		/// </summary>
		private const  int LInst_Mask = 137;
		internal const int LInst_F_Mask = 1;
		internal const int LInst_S_Mask = 8;
		private const  int LMin_Mask = 274;
		private const  int Leq_Mask = 64;
		private const  int Overload_Mask = 4096;

		private const int ShortLeq_Mask = 8192;
		private const int ShortLPeak_Mask = 16384;
		private const int ShortOverload_Mask = 32768;
                
		private const int LInstCPB_F_Mask = 65536;
		private const int LeqCPB_Mask = 4194304;
		private const int Header_Mask = 8388608;

		#region  private Variables
		private bool disposed;
		private bool twoChannelPressure;
		private short intensitydBCorrection;
		private short velocitydBCorrection;
		private short calibrationIntensitydBCorrection;
		private short calibrationVelocitydBCorrection;
		/// <summary>
		/// True only until the first Initialize call finishes; it keeps handler subscription from
		/// running more than once.
		/// </summary>
		private bool initialize = true;
		#endregion
				
		#region Constructor
		
		public FrontendSI(string name, bool Instrument2270):base(name, Instrument2270)
		{
			// try/catch required to get all exceptons generated as being CLS-Compliant

			try
			{			
				Splitter = new SplitterSI();

				// A wrapper is created when none exists yet, and always when running under the
				// simulator.
				if ( (SetupInterface == null) || PRIROLOR.BasicEnv.Hardware.FrontendWrapperFactory.RunningSimulator)
				{
					SetupInterface = FrontendWrapperFactory.CreateWrapper(); 
				}

				Outputs.Frontend     = this;
				Outputs.Splitter     = Splitter;

				Settings.Frontend    = this;
				Settings.Splitter    = Splitter;	
				Settings.SetupInterface = SetupInterface;
				Splitter.SetupInterface = SetupInterface;
				Splitter.Frontend = this;
			
				Settings.InitSetup();
			
				Settings.DSPProgram = DSPCpbBandwidth.ThirdOctaves;
				Settings.Stacked = false;

				
				SetupInterface.ReadDataMode = TReadDataMode.Mode16Bites;
			
				// These constants are kept in fields so later measurement commands can use them
				// without querying the DSP again.
				SetupInterface.GetDspCon("ConMStop", out dspStop);
				SetupInterface.GetDspCon("ConMPause", out dspPause);
				SetupInterface.GetDspCon("ConMRMSReset", out rmsReset);
				SetupInterface.GetDspCon("ConMGPSync", out this.GPSync);
			
				// Both channels get the same calibration value, 1200*10 = 12000.
				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch1, (short)(1200*10));
				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch2, (short)(1200*10));
			
				// setting summation time
				SetupInterface.SetDspParArray("Par_TiPre", 3, ms1000);
				// Indices 0 to 3 of Par_TiPre pair with the same indices of Par_MeSET below, so
				// each summation time has its own result selection.
				SetupInterface.SetDspParArray("Par_TiPre", 2,    100);
				SetupInterface.SetDspParArray("Par_TiPre", 1,     10);
				SetupInterface.SetDspParArray("Par_TiPre", 0,    200);
			
				//setting time for CPBResults
				SetupInterface.SetDspParArray("Par_MeSET", 3, LeqCPB_Mask|Header_Mask|Overload_Mask|LPeak_Mask);  // 0xc01800 
				// Entry 2 sets Header, the three short-term masks and LInst_Mask; with LInst_Mask
				// included, that gives 0x800000 | 0x8000 | 0x2000 | 0x89.
				SetupInterface.SetDspParArray("Par_MeSET", 2, Header_Mask|ShortOverload_Mask|ShortLeq_Mask|LInst_Mask);  // 0x80a089
				SetupInterface.SetDspParArray("Par_MeSET", 1, Header_Mask);  // 0x800000 
				SetupInterface.SetDspParArray("Par_MeSET", 0, Header_Mask|LInstCPB_F_Mask);  // 0x810000

				//Retrieve number of samples to output
				SetupInterface.GetDspCon("ConMSndOL", out this.MSndOL);
				SetupInterface.GetDspCon("ConMSndOR", out this.MSndOR);
				SetupInterface.SetDspSwi("Swi_SndOL", "NodFilLL");
				SetupInterface.SetDspSwi("Swi_SndOR", "NodFilLR");

				SetupInterface.GetDspPar("Par_ResLim", out ParResLim);
				SetupInterface.GetDspPar("Par_SOLim", out ParSOLim);

				int MeCrosB;
				SetupInterface.GetDspCon("ConMCrosB", out MeCrosB);
			
				int mode;
				SetupInterface.GetDspPar("Par_Mode", out mode);
				// ORing in the cross bit leaves the other mode bits untouched; the
				// TwoChannelPressure setter later clears or sets this same bit.
				SetupInterface.SetDspPar("Par_Mode", mode | MeCrosB);
			
				SetupInterface.SetDspSwi("Swi_WFilL", "NodAnaIL");
				SetupInterface.SetDspSwi("Swi_WFilR", "NodAnaIR");
			
				// Internal calibration runs only after all DSP parameters and switches above are
				// set.
				Settings.DoInternalCalibration();
				SetupInterface.DACPower = TOnOff.EOn;
			}
			catch
			{
				// Disposes the splitter created above before rethrowing, so a failed construction
				// does not keep it alive.
				Splitter.Dispose();
				throw new Exception("A non-CLS-compliant exception occurred when" +
					"attempting to instantiate a 2270 Frontend control object.");
			}
		}
		#endregion
				
		public override void DefaultSettings()
		{
			Stacked = false;
		
			Settings.BroadBandFreqWeight = BroadBandFreqWeight.AC;
		
			Settings.CpbFreqWeight = FreqWeight.Z;
		
			Settings.PeakFreqWeight = FreqWeight.C;
			
			// The input, transducer and filter settings below are applied after the measurement
			// has been stopped.
			StopMeasurement();
            
			Settings.TransducerFamily = FamilyEnum.Microphone;
			((SettingsSI)Settings).SetInput(TInputSignal.Microphone, InputEnum.TopSocket);
			Settings.PolVoltage =  PolVolt.V0; 
			Settings.MicrophoneType = MicrophoneType.M4189;
			Settings.SoundField = SoundField.FreeField;
			Settings.WindScreenCorrection = WindScreenCorrection.NoCorrection;
		
			Settings.HighPassFilter = THpfFrequency.Hz5;
		
			Settings.StatisticsBase = StatisticsBase.LAF;
		
			Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
			Settings.MaxRecordingLevel = MaxRecordingLevel.Max90dB;
			Settings.SoundRecordingAGC = false;
			Settings.SoundRecordingFreqWeight = FreqWeight.Z;
		}

		public override void Initialize()
		{
			lock(this)
			{
				base.Initialize ();

				// On a repeated call the handlers are already attached, so only the outputs are
				// refreshed and the last band layout is raised again.
				if (!initialize)
				{
					Outputs.Initialize();
					// Here the receive count comes from Settings.NoOfBandsToReceive rather than
					// being recomputed as in the first-call branch.
					OnCPBBandsChanged(((SettingsSI) Settings).FirstBandIndex,((SettingsSI)Settings).NoOfBands,
						((SettingsSI)Settings).Bandwidth,((SettingsSI)Settings).OctaveBase, ((SettingsSI)Settings).NoOfBandsToReceive);
				}
				else
				{
					Splitter.OnRunning      += new Running(SplitterRunning);  
					Splitter.OnBusy         += new PRIROLOR.BasicEnv.Application.Busy(SplitterBusy);

					Splitter.OnTimer1Header += new HeaderHandler(OnHeader);
					Splitter.OnStopFooter   += new FooterHandler(this.OnStopFooter);
					this.measurementChanged += new MeasurementChanged(this.executeCommand);

					Outputs.Initialize();
					Settings.Initialize();

					Splitter.OnTimer2Footer += new FooterHandler(this.FooterTimer2);
					Splitter.OnTimer0Footer += new FooterHandler(this.FooterTimer0);
					Splitter.OnTimer3Footer += new FooterHandler(this.FooterSlow);
					// Two handlers share the Timer3 footer; FooterSlow is attached first and so is
					// invoked before PresetTimeCheck.
					Splitter.OnTimer3Footer += new FooterHandler(this.PresetTimeCheck);
					Splitter.OnBufferOverrun += new BufferOverrunHandler(this.BufferOverrunInFrontend);
			
					OnCPBBandsChangedEvent += new CPBBandsChanged(this.BandsChanged);
			
					int noOfBands;
					noOfBands = ((SettingsSI)Settings).NoOfBands;
			
					int noOfBandsToReceive;
			
					// Bandwidth 3 adds three extra bands to receive, any other bandwidth adds one;
					// with 30 bands this gives 33 or 31.
					if(((SettingsSI)Settings).Bandwidth == 3) //FirstOctave
					{
						noOfBandsToReceive = noOfBands+3;
					}
					else
					{
						noOfBandsToReceive = noOfBands+1;
					}
			
					OnCPBBandsChanged(((SettingsSI)Settings).FirstBandIndex,noOfBands,
						((SettingsSI)Settings).Bandwidth,((SettingsSI) Settings).OctaveBase,noOfBandsToReceive);

					((System.Threading.EventWaitHandle)Splitter.getDataEvent).Set();

					initialize = false;
				}
			}
		}
		
				
		/// <summary>
		/// Fetch the settings and outputs making them valid for SI
		/// </summary>
		internal override void InitializeSettings()
		{
			this.Settings = new SettingsSI();
		}
	
		internal override void InitializeOutputs()
		{
			this.Outputs = new OutputsSI();
		}
		
		public override void Start()
		{
			bool waitDone = false;

			lock (this)
			{
				this.presetTimeCounter = 0;
				this.presetTimeReached = false;

				// The preset-time counter and flag are cleared before the start input is queued,
				// so the new run counts from zero.
				waitDone = this.NewMeasurementInput(FrontendBase.msI.start);
			}

			// WaitDone runs after the lock is released, so the wait does not hold the lock on this
			// object.
			if (waitDone)
			{
				this.WaitDone();
			}
		}

		public bool TwoChannelPressure
		{
			get
			{
				return twoChannelPressure;
			}
			set
			{
				lock(this)
				{
					twoChannelPressure = value;
					
					//Set weightings and write fileterdata using fileterweights according the the specifications.
					int MeCrosB;
					SetupInterface.GetDspCon("ConMCrosB", out MeCrosB);
					int mode;
					SetupInterface.GetDspPar("Par_Mode", out mode);
				
					if(twoChannelPressure)
					{
						// Clearing the cross bit leaves the other Par_Mode bits as they were.
						SetupInterface.SetDspPar("Par_Mode", ~MeCrosB & mode); //switch off two channel mode
						// In this mode both channels follow the Ch1 CPB weighting; A and B both
						// route to the A filter nodes, while the splitter records the actual
						// value, which may be B.
						FreqWeight temp = this.Settings.GetCpbFreqWeight(TChannels.Ch1);
						// A weighting other than A, B, C or Z changes neither the switches nor the
						// splitter weights.
						switch(temp)
						{
							case FreqWeight.A:
							case FreqWeight.B:
								//switch to A-weighting
								SetupInterface.SetDspSwi("Swi_BPFL","NodFilAL");
								SetupInterface.SetDspSwi("Swi_BPFR","NodFilAR");
								Splitter.CPBFreqWeightR = temp;
								Splitter.CPBFreqWeightL = temp;
					
									
								break;
							case FreqWeight.C:
								//switch to C-weighting
								SetupInterface.SetDspSwi("Swi_BPFL","NodFilCL");
								SetupInterface.SetDspSwi("Swi_BPFR","NodFilCR");	
								Splitter.CPBFreqWeightL = temp;
								Splitter.CPBFreqWeightR = temp;
								break;
							case FreqWeight.Z:
								//switch to Z-weighting
								SetupInterface.SetDspSwi("Swi_BPFL","NodFilLL");
								SetupInterface.SetDspSwi("Swi_BPFR","NodFilLR");
								Splitter.CPBFreqWeightL = temp;
								Splitter.CPBFreqWeightR = temp;
								break;
						}
			
							
						// Each channel's current correction is read back from the interface and
						// applied again through SetDBCorrection.
						int dBCorrection1;
						int dBCorrection2;
						SetupInterface.GetdBCorrection(TChannels.Ch1, out dBCorrection1);
						SetupInterface.GetdBCorrection(TChannels.Ch2, out dBCorrection2);

						SetDBCorrection(TChannels.Ch1, (short)dBCorrection1);
						SetDBCorrection(TChannels.Ch2, (short)dBCorrection2);
					}
					else
					{
						//switch on two channel mode
						SetupInterface.SetDspPar("Par_Mode", MeCrosB | mode);
						// Each channel's own weighting is written back, undoing the shared Ch1
						// weighting of the other branch, and then the mean-pressure correction is
						// applied.
						Settings.SetCpbFreqWeight(
							TChannels.Ch1,Settings.GetCpbFreqWeight(TChannels.Ch1));
						Settings.SetCpbFreqWeight(
							TChannels.Ch2,Settings.GetCpbFreqWeight(TChannels.Ch2));
						((SettingsSI)Settings).SetMeanPressuredBCorrection();
					}
				}
			}
		}

		/// <summary>
		/// Sets and gets the CalibrationIntensitydBCorrection
		/// </summary>
		public virtual short CalibrationIntensitydBCorrection
		{
			set
			{
				calibrationIntensitydBCorrection = value;
			}
			get
			{
				return calibrationIntensitydBCorrection;
			}
		}
		
		/// <summary>
		/// Sets and gets the IntensitydBCorrection
		/// </summary>
		public virtual short IntensitydBCorrection
		{
			set
			{
				intensitydBCorrection = value;
			}
			get
			{
				return intensitydBCorrection;
			}
		}

		/// <summary>
		/// Sets and gets the VelocitydBCorrection
		/// </summary>
		public virtual short VelocitydBCorrection
		{
			set
			{
				velocitydBCorrection = value;
			}
			get
			{
				return velocitydBCorrection;
			}
		}

		/// <summary>
		/// Sets and gets the CalibrationVelocitydBCorrection
		/// </summary>
		public virtual short CalibrationVelocitydBCorrection
		{
			set
			{
				calibrationVelocitydBCorrection = value;
			}
			get
			{
				return calibrationVelocitydBCorrection;
			}
		}
		
		public override void BackErase()
		{
			bool waitDone = false;

			lock (this)
			{
				OnMeasurementChanged(FrontendBase.measurementDescState.backEraseDesc);
				if (this.presetTimeMode == TOnOff.EOff)
				{
					this.presetTimeCounter = 0;
					this.presetTimeReached = false;
    			}
			}

			if (waitDone)
			{
				this.WaitDone();
			}
		}
		
		public override void Reset()
		{
			lock (this)
			{
				this.presetTimeCounter = 0;
				this.presetTimeReached = false;

				this.ResetMeasurement();
				base.OnMeasurementChanged(FrontendBase.measurementDescState.resetDesc);
			}
		}
		
		internal override bool Stacked
		{
			get
			{
				return base.Stacked;
			}
			set
			{
				// The base value is stored before the check, so passing true raises an exception;
				// passing false programs the five measurement registers below.
				base.Stacked = value;
				if (value)
				{
					throw new Exception("Stacked not allowed in sound intensity");
				}

				// R1 and L1 get the same value, and R2 and L2 get the same value.
				SetupInterface.SetDspPar("Par_MeR1", 12695689); 
				SetupInterface.SetDspPar("Par_MeR2", 12656777); 
				SetupInterface.SetDspPar("Par_MePau", 12687497);
				SetupInterface.SetDspPar("Par_MeL1", 12695689); 
				SetupInterface.SetDspPar("Par_MeL2", 12656777);
			}
		}
		
		/// <summary>
		/// noOfBandsToReceive is accepted to match the CPBBandsChanged signature; only the other
		/// four values go into the descriptor.
		/// </summary>
		private void BandsChanged(int firstBandIndex,int noOfBands, int bandwidth, int octaveBase,int noOfBandsToReceive)
		{
			AxisType axisType;

			// octaveBase 2 gives a base-2 CPB axis; every other value a base-10 one.
			if(octaveBase == 2)
			{
				axisType = AxisType.CPB2;
			}
			else
			{
				axisType = AxisType.CPB10;
			}

			// The descriptor uses the Axis category with the two zero arguments, the chosen axis
			// type, the first band index, the bandwidth and the band count.
			AxisDescriptor axisDescriptor =
				new AxisDescriptor(DataDescriptorCategory.Axis, 0, 0, axisType, 
                firstBandIndex, bandwidth, noOfBands);

			OnExecuteCommand(CommandType.AxisDescriptor, axisDescriptor);
		}
		
		internal void OnCPBBandsChanged(int firstBandIndex, int noOfbands, int bandwidth, int octaveBase, int noOfBandsToReceive)
		{
			// With no subscribers the raise does nothing, so calling it before Initialize is
			// harmless.
			if (OnCPBBandsChangedEvent != null)
			{
				OnCPBBandsChangedEvent(firstBandIndex, noOfbands, bandwidth,
					octaveBase, noOfBandsToReceive);
			}
		}

		#region IDisposable Members

		// The destructor cannot be called.  It is called automatically by
		// the CLR.
		~FrontendSI()
		{
			// The base class finalizer is called automatically.
			Dispose(false);
		}

		/// <summary>
		/// Finalization is suppressed first, so the finalizer's Dispose(false) does not also run
		/// for an object that is explicitly disposed.
		/// </summary>
		public override void Dispose()
		{
			// This object will be cleaned up by the Dispose method.
			System.GC.SuppressFinalize(this);
			Dispose(true);				
		}

		/// <summary>
		/// The base class releases its resources first; the disposed flag is set only on the
		/// explicit disposing path, and a second explicit call returns early.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Let the base class deal with disposing of its allocated 
			// resources.

			base.Dispose(disposing); 

			if (disposing)
			{
				if (disposed)
					return;

				// Clean up any resources allocated by this object.
				disposed = true;
			}
		}
		#endregion
	}
}
