using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>Front-end control object for 2270 in RT mode.</summary>
	public class FrontendRT : FrontendBase
	{
		//Masks used when routing data from RT hardware to this object.
		//Constants used to describe DSP bits
		private const int LInst_Mask = 0x89;		//1000 1001
		private const int LInst_F_Mask = 1;			//0000 0001
		private const int LInst_S_Mask = 8;			//0000 1000

		private const int LMin_Mask = 0x112;		//1 0001 0010
		private const int Leq_Mask = 0x40;			//0100 0000
		private const int LPeak_Mask = 0x800;		//1000 0000 0000
		private const int Overload_Mask = 0x1000;	//1 0000 0000 0000
		private const int ShortLeq_Mask = 0x2000;
		private const int ShortLPeak_Mask = 0x4000;
		private const int ShortOverload_Mask = 0x8000;
		private const int LInstCPB_F_Mask = 0x10000;
		private const int LInstCPB_S_Mask = 0x80000;
		private const int LeqCPB_Mask = 0x400000;	//100 0000 0000 0000 0000 0000
		private const int Header_Mask = 0x800000;	//1000 0000 0000 0000 0000 0000

		private bool initialize = true;

		/// <summary>Constructor, opens the hardware and reads the calibration.</summary>
		public FrontendRT(string name, bool Instrument2270):base(name, Instrument2270)
		{
			try
			{
				// Created first so the catch block can dispose it if a later step throws.
				Splitter = new SplitterRT();

				// An existing SetupInterface is reused. A new wrapper is created only when none
				// exists or the simulator is running.
				if(SetupInterface == null || FrontendWrapperFactory.RunningSimulator)
					SetupInterface = FrontendWrapperFactory.CreateWrapper();
				Outputs.Frontend = this;
				Outputs.Splitter = Splitter;
				Settings.Frontend = this;
				Settings.Splitter = Splitter;
				Settings.SetupInterface = SetupInterface;
				Splitter.SetupInterface = SetupInterface;
				Splitter.Frontend = this;
				Settings.InitSetup();
				Settings.DSPProgram = DSPCpbBandwidth.ThirdOctaves;
				Settings.Stacked = true;

				//The DLL runs in RT mode, which requires that read data is generated
				SetupInterface.ReadDataMode = TReadDataMode.Mode16Bites;

				// Get DSP controls :
				SetupInterface.GetDspCon("ConMStop" , out dspStop);	  //Stop sign. Measurement stops when all these bits are '1'
				SetupInterface.GetDspCon("ConMPause", out dspPause);  //Pause sign. Measurement pauses when just one of these bits are '1'
				SetupInterface.GetDspCon("ConMRMSReset", out rmsReset); //Resetting RMS detectors

				SetupInterface.GetDspCon("ConMGPSync", out GPSync);		//External logging synchronisation

				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch1, 12000);
				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch2, 12000);
				// Set DSP time constants
				SetupInterface.SetDspParArray("Par_TiPre", 3, 5);
				SetupInterface.SetDspParArray("Par_TiPre", 2, 200);
				SetupInterface.SetDspParArray("Par_TiPre", 1, ms1000);
				SetupInterface.SetDspParArray("Par_TiPre", 0, 100);

				// Set measurement results
				SetupInterface.SetDspParArray("Par_MeSET" , 3, 0xC01800);
				SetupInterface.SetDspParArray("Par_MeSET" , 2, 0x802089);
				SetupInterface.SetDspParArray("Par_MeSET" , 1, 0x800152);
				SetupInterface.SetDspParArray("Par_MeSET" , 0, 0x890000);

				// Get Left and Right Sound power control bits
				SetupInterface.GetDspCon("ConMSndOL" , out MSndOL);
				SetupInterface.GetDspCon("ConMSndOR" , out MSndOR);

				// Set Left and Right Sound filter input switch
				SetupInterface.SetDspSwi("Swi_SndOL" , "NodFilLL");
				SetupInterface.SetDspSwi("Swi_SndOR" , "NodFilLR");

				// Get Response and Source limitation parameters
				SetupInterface.GetDspPar("Par_ResLim" , out ParResLim);
				SetupInterface.GetDspPar("Par_SOLim" , out ParSOLim);

				// Set Left and Right Weighted filter input switch
				SetupInterface.SetDspSwi("Swi_WFilL" , "NodAnaIL");
				SetupInterface.SetDspSwi("Swi_WFilR" , "NodAnaIR");

				// Set CPB analysis enable mode
				SetupInterface.SetDspPar("Par_OSubS" , 4);

				// Do calibration
				Settings.DoInternalCalibration(); 

				//Activate Microphone bias
				SetupInterface.DACPower = TOnOff.EOn;
			}
			catch
			{
				Splitter.Dispose();
				// Every failure in the setup sequence ends here, including throws that are not
				// Exception. The Splitter is disposed, and a new Exception is thrown in place of
				// the one caught.
				throw new System.Exception("A non-CLS-compliant exception occurred when" +
					"attempting to instantiate a 2270 Frontend control object.");
			}
		}


		/// <summary>
		/// Set up default settings when instantiating the frontend. Please don't change
		/// default settings just on a customer's or supplier's suggestion. It should be 
		/// compliant to prEN 50499.
		/// </summary>
		public  override void DefaultSettings()
		{
			// Base defaults are applied first. The weightings below then replace the base values.
			base.DefaultSettings();

			Settings.BroadBandFreqWeight=BroadBandFreqWeight.AC;
			Settings.CpbFreqWeight=FreqWeight.Z;		

			Settings.PeakFreqWeight=FreqWeight.Z;		//Z
			//No recommendations in the prEN 50499. This corresponded with the customer demands.
			//In previous Noise software we had Z. Letting Z remain.

			StopMeasurement();
			
			// Transducer, input and recording settings are applied only after the measurement has
			// been stopped.
			Settings.TransducerFamily = FamilyEnum.Microphone;							
			Settings.SetInput(TInputSignal.Microphone, InputEnum.TopSocket);
			Settings.PolVoltage=PolVolt.V0;
			Settings.MicrophoneType=MicrophoneType.M4189;
			Settings.SoundField=SoundField.FreeField;
			Settings.WindScreenCorrection=WindScreenCorrection.NoCorrection;
			Settings.HighPassFilter=THpfFrequency.Hz5;

			Settings.StatisticsBase=StatisticsBase.LAF;

			Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
			Settings.MaxRecordingLevel = MaxRecordingLevel.Max90dB;
			Settings.SoundRecordingAGC = false; 
			Settings.SoundRecordingFreqWeight = FreqWeight.Z;
			
		}


		/// <summary>Initializes the frontend processing unit and prepares it for measurement.</summary>
		public override void Initialize()
		{
			lock(this)
			{
				base.Initialize();
				// After the first call, only the band layout is announced again. Handlers are
				// attached once, because attaching them a second time would make every header and
				// footer call them twice.
				if(!initialize) //As we don't want to add event handling when we are already initialized
				{
					Stacked = true;
					OnCPBBandsChanged(((SettingsRT)Settings).FirstBandIndex, ((SettingsRT)Settings).NoOfBands,
						((SettingsRT)Settings).Bandwidth, ((SettingsRT)Settings).OctaveBase, ((SettingsRT)Settings).NoOfBandsToReceive);
					return;
				}
				Splitter.OnRunning  += new Running(SplitterRunning);
				Splitter.OnBusy     += new Busy(SplitterBusy);
				Splitter.OnTimer3Header += new HeaderHandler(OnHeader);
				Splitter.OnStopFooter   += new FooterHandler(OnStopFooter);
				measurementChanged += new MeasurementChanged(executeCommand);

				Outputs.Initialize();
				Settings.Initialize();

				Splitter.OnTimer2Footer += new FooterHandler(FooterTimer2);
				Splitter.OnTimer0Footer += new FooterHandler(FooterTimer0);
				// This timer mapping differs from FrontendCPB. Here the header comes with Timer3,
				// and the slow footer and preset check come with Timer1.
				Splitter.OnTimer3Footer += new FooterHandler(FooterTimer1);
				Splitter.OnTimer1Footer += new FooterHandler(FooterSlow); 
				Splitter.OnTimer1Footer += new FooterHandler(PresetTimeCheck);
				Splitter.OnBufferOverrun += new BufferOverrunHandler(BufferOverrunInFrontend);
				
				cpbBandsChanged += new CPBBandsChanged(BandsChanged);
				// The first announcement computes the number of bands to receive: bandwidth 3 adds
				// 3 to NoOfBands, and any other bandwidth adds 1. So 10 bands give 13 or 11. Later
				// calls pass Settings.NoOfBandsToReceive instead.
				OnCPBBandsChanged(((SettingsRT)Settings).FirstBandIndex, ((SettingsRT)Settings).NoOfBands, ((SettingsRT)Settings).Bandwidth, ((SettingsRT)Settings).OctaveBase, 
									(((SettingsRT)Settings).Bandwidth == 3 ? ((SettingsRT)Settings).NoOfBands + 3 : ((SettingsRT)Settings).NoOfBands + 1));
				// Signalled only after all handlers are attached and the first band layout has
				// been announced.
				Splitter.getDataEvent.Set();
				initialize = false;
			}
		}

		internal override void InitializeSettings()
		{
			Settings = new SettingsRT();
		}

		internal override void InitializeOutputs()
		{
			Outputs = new OutputsRT();
		}

		/// <summary>
		/// Starts the internal measurement state machine using a start/stop sequence
		/// </summary>
		public override void Start()
		{
			bool start=false;
			lock(this)
			{
				// Preset-time state is cleared before the new measurement input, so the new
				// measurement starts counting from zero.
				presetTimeCounter = 0;
				presetTimeReached = false;
				// Sends the stop/start sequence. StartAfterCalibration and FrontendCPB.Start send
				// only a start.
				start = NewMeasurementInput(msI.stopStart);
				SetupInterface.SetSetttlingTime(200);
			}
			// WaitDone runs outside the lock, so this object's lock is not held while waiting.
			if (start)
				WaitDone();
		}

		internal override void ResetMeasurement()
		{
			SetupInterface.GetDspPar("Par_Mode", out DSPMode);
			// The RMS reset is pulsed only when not every stop bit is set in Par_Mode. The other
			// mode bits are kept: the reset bit is ORed in, held for 200 ms, then masked off
			// again. The sleep blocks the calling thread for that time.
			if ((dspStop & DSPMode) != dspStop)
			{
				SetupInterface.SetDspPar("Par_Mode" , (rmsReset | DSPMode));
				System.Threading.Thread.Sleep(200);
				SetupInterface.SetDspPar("Par_Mode" ,(~rmsReset & DSPMode));
			}
		}

		/// <summary>
		/// Starts the internal measurement state machine using an start signal
		/// </summary>
		public virtual void StartAfterCalibration()
		{
			bool startMeasurement=false;
			lock(this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				// Sends a plain start instead of the stop/start sequence used by Start.
				startMeasurement = NewMeasurementInput(msI.start);
				SetupInterface.SetSetttlingTime(200);
			}
			if (startMeasurement)
				WaitDone();
		}

		void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase, int noOfBandsToReceive)
		{
			AxisType t;
			// An octaveBase of 2 gives a base-2 CPB axis; any other value a base-10 one.
			// noOfBandsToReceive is not used here.
			if(octaveBase == 2)
				t = AxisType.CPB2;
			else
				t = AxisType.CPB10;
			AxisDescriptor o = new AxisDescriptor(DataDescriptorCategory.Axis,0, 
				0, t, 
				firstBandIndex, bandwidth, noOfBands);
			OnExecuteCommand(CommandType.AxisDescriptor, o);
		}



		//**** Events and delegates ****

		//delegate used when something changes in anything but the time channels
		internal delegate void CPBBandsChanged(int firstBandIndex, int noOfBands, 
			int bandWidth, int octaveBase, int noOfBandsToReceive);
		
		private CPBBandsChanged cpbBandsChanged;
		internal void OnCPBBandsChanged(int firstBandIndex, int noOfbands, int bandwidth, int octaveBase, 
			int noOfBandsToReceive)
		{
			if(cpbBandsChanged != null)
				cpbBandsChanged(firstBandIndex, noOfbands, bandwidth, octaveBase, noOfBandsToReceive);
		}
		
		/// <summary>
		/// Synchronized accessors lock this instance, the same lock that lock(this) takes
		/// elsewhere. So subscribing waits while Initialize, Start or Reset holds it.
		/// </summary>
		internal event CPBBandsChanged OnCPBBandsChangedEvent	//just for use in this class
		{
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]	
			add
			{            
				cpbBandsChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]	
			remove
			{            
				cpbBandsChanged -= value;
			}
		}
		

		internal override bool Stacked
		{
			get
			{
				return (base.Stacked);
			}
			set
			{
				// The base value is stored first, then the DSP result parameters are written. True
				// and false write different sets.
				base.Stacked=value;
				if(value)
				{
					SetupInterface.SetDspPar("Par_MeR1" , 0xC929DB);
					SetupInterface.SetDspPar("Par_MeR2" , 0xC921DB);
					SetupInterface.SetDspPar("Par_MePau", 0x8911DB);
					SetupInterface.SetDspPar("Par_MeL1" , 0x801000);
					SetupInterface.SetDspPar("Par_MeL2" , Header_Mask);
				}
				else
				{
					SetupInterface.SetDspPar("Par_MeR1" , 0xC939DB);
					SetupInterface.SetDspPar("Par_MeR2" , 0xC921DB);
					SetupInterface.SetDspPar("Par_MePau", 0x8911DB);
					SetupInterface.SetDspPar("Par_MeL1" , 0xC939DB);
					SetupInterface.SetDspPar("Par_MeL2" , 0xC921DB);
				}
			}
		}

		
		/// <summary>Finalizes current instance.</summary>
		~FrontendRT()
		{
			Dispose(false);
		}

		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		public override void Dispose()
		{
			// Both the finalizer path and this path reach base.Dispose. Only this path passes
			// true, so only this path sets disposed.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		bool disposed = false;
		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}


	/// <summary>Front-end control object for 2270 in Baseband mode.</summary>
	public class FrontendBA : FrontendRT
	{
		/// <summary>Constructor, opens the hardware and reads the calibration.</summary>
		public FrontendBA(string name, bool Instrument2270):base(name, Instrument2270)
		{
		}

		internal override void InitializeSettings()
		{
			Settings = new SettingsBA();
		}
		/// <summary>
		/// Starts the internal measurement state machine using a start/stop sequence
		/// </summary>
		public override void Start()
		{
			bool start=false;
			lock(this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				start = NewMeasurementInput(msI.stopStart);
				SetupInterface.SetSetttlingTime(200);
			}
			if (start)
				WaitDone();
		}
	}


	/// <summary>Front-end control object for 2270 in CPB mode.</summary>
	public class FrontendCPB : FrontendBase
	{
		//Masks used when routing data from RT hardware to this object.
		//Constants used to describe DSP bits
		private const int LInst_Mask = 0x89;		//1000 1001  
		internal const int LInst_F_Mask = 1;			//0000 0001  
		internal const int LInst_S_Mask = 8;			//0000 1000  

		private const int LMin_Mask = 0x112;		//1 0001 0010
		private const int LMax_Mask = 0x224;	    //10 0010 0100
		private const int Leq_Mask = 0x40;			//0100 0000
		private const int Lim_Mask = 0x400;			//100 0000 0000
		private const int LPeak_Mask = 0x800;		//1000 0000 0000
		private const int Overload_Mask = 0x1000;	//1 0000 0000 0000
		private const int ShortLeq_Mask = 0x2000;
		private const int ShortLPeak_Mask = 0x4000;
		private const int ShortOverload_Mask = 0x8000;
		private const int LInstCPB_F_Mask = 0x10000;
		private const int LMinCPB_F_Mask = 0x20000;
		private const int LMaxCPB_F_Mask = 0x40000;
		private const int LInstCPB_S_Mask = 0x80000;
		private const int LMinCPB_S_Mask = 0x100000;
		private const int LMaxCPB_S_Mask = 0x200000;
		private const int LeqCPB_Mask = 0x400000;	//100 0000 0000 0000 0000 0000
		private const int Header_Mask = 0x800000;	//1000 0000 0000 0000 0000 0000

		private bool initialize = true;


		/// <summary>Constructor, opens the hardware and reads the calibration.</summary>
		public FrontendCPB(string name, bool Instrument2270):base(name, Instrument2270)
		{
			try
			{
				Splitter = new SplitterCPB();

				if(SetupInterface == null || FrontendWrapperFactory.RunningSimulator)
					SetupInterface = FrontendWrapperFactory.CreateWrapper();
				Outputs.Frontend = this;
				Outputs.Splitter = Splitter;
				Settings.Frontend = this;
				Settings.Splitter = Splitter;
				Settings.SetupInterface = SetupInterface;
				Splitter.SetupInterface = SetupInterface;
				Splitter.Frontend = this;
				Settings.InitSetup();
				Settings.DSPProgram = DSPCpbBandwidth.ThirdOctaves;
				Settings.Stacked = true;
				//Frontend is open in the RT mode, this just means that the read data is generated
				SetupInterface.ReadDataMode = TReadDataMode.Mode16Bites;

				// Get DSP controls :
				SetupInterface.GetDspCon("ConMStop" , out dspStop);	  //Stop sign. Measurement stops when all these bits are '1'
				SetupInterface.GetDspCon("ConMPause", out dspPause);  //Pause sign. Measurement pauses when just one of these bits are '1'
				SetupInterface.GetDspCon("ConMRMSReset", out rmsReset); //Resetting RMS detectors

				SetupInterface.GetDspCon("ConMGPSync", out GPSync);		//External logging synchronisation

				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch1, 12000);
				SetupInterface.SetCalibrationRelTodBV(TChannels.Ch2, 12000);
				SetupInterface.SetDspParArray("Par_TiPre" , 3 , ms1000);
				SetupInterface.SetDspParArray("Par_TiPre" , 2 , 100);
				SetupInterface.SetDspParArray("Par_TiPre" , 1 , 10);
				SetupInterface.SetDspParArray("Par_TiPre" , 0 , 200); 
				// Set measurement results
				SetupInterface.SetDspParArray("Par_MeSET" , 3 , 0xF61F76);
				SetupInterface.SetDspParArray("Par_MeSET" , 2 , 0x80A089);
				SetupInterface.SetDspParArray("Par_MeSET" , 1 , 0x800009);
				SetupInterface.SetDspParArray("Par_MeSET" , 0 , 0x890000);

				// Get Left and Right Sound power control bits
				SetupInterface.GetDspCon("ConMSndOL" , out MSndOL);	// Changed from ConMSLOL to ConMSndOL move this to CPB channel control.
				SetupInterface.GetDspCon("ConMSndOR" , out MSndOR);	// Changed from ConMSLOR to ConMSndOR move this to CPB channel control.

				// Set Left and Right Sound filter input switch
				SetupInterface.SetDspSwi("Swi_SndOL" , "NodFilLL");
				SetupInterface.SetDspSwi("Swi_SndOR" , "NodFilLR");

				// Get Response and Source limitation parameters
				SetupInterface.GetDspPar("Par_ResLim" , out ParResLim);
				SetupInterface.GetDspPar("Par_SOLim" , out ParSOLim);

				// Set Left and Right Weighted filter input switch
				SetupInterface.SetDspSwi("Swi_WFilL" , "NodAnaIL");
				SetupInterface.SetDspSwi("Swi_WFilR" , "NodAnaIR");

				Settings.DoInternalCalibration(); // Changed from InternalCalibration() - The Settings value has to be updated before setting DSP values.

				//Activate Microphone bias
				SetupInterface.DACPower = TOnOff.EOn;
			}
			catch
			{
				// Every failure in the setup sequence ends here, including throws that are not
				// Exception. The Splitter is disposed, and a new Exception is thrown in place of
				// the one caught.
				Splitter.Dispose();
				throw new System.Exception("A non-CLS-compliant exception occurred when" +
					"attempting to instantiate a 2270 Frontend control object.");
			}
		}

		/// <summary>
		/// Set up default settings when instantiating the frontend. Please don't change
		/// default settings just on a customer's or supplier's suggestion. It should be 
		/// compliant to prEN 50499.
		/// </summary>
		public  override void DefaultSettings()
		{
			Stacked = true;  // Need to set the mode before the frequency weights, otherwise FLAT and Z will be bypassed and limited.
			Settings.BroadBandFreqWeight=BroadBandFreqWeight.AC;
			Settings.CpbFreqWeight=FreqWeight.Z;

			Settings.PeakFreqWeight=FreqWeight.C;

			StopMeasurement();
			
			Settings.TransducerFamily = FamilyEnum.Microphone;							
			Settings.SetInput(TInputSignal.Microphone, InputEnum.TopSocket);
			Settings.PolVoltage=PolVolt.V0;
			Settings.MicrophoneType=MicrophoneType.M4189;
			Settings.SoundField=SoundField.FreeField;
			Settings.WindScreenCorrection=WindScreenCorrection.NoCorrection;
			Settings.HighPassFilter=THpfFrequency.Hz5;

			Settings.StatisticsBase=StatisticsBase.LAF;

			Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
			Settings.MaxRecordingLevel = MaxRecordingLevel.Max90dB;
			Settings.SoundRecordingAGC = false; 
			Settings.SoundRecordingFreqWeight = FreqWeight.Z;
			
		}


		/// <summary>Initializes the frontend processing unit and prepares it for measurement.</summary>
		public override void Initialize()
		{
			lock(this)
			{
				base.Initialize();
				// After the first call, Outputs is reinitialized and the bands are announced
				// again. Handlers are not attached a second time.
				if(!initialize) //As we don't want to add event handling when we are already initialized
				{
					Outputs.Initialize();
					OnCPBBandsChanged(((SettingsCPB)Settings).FirstBandIndex, ((SettingsCPB)Settings).NoOfBands, 
						((SettingsCPB)Settings).Bandwidth, ((SettingsCPB)Settings).OctaveBase);
					return;
				}
				Splitter.OnRunning += new Running(SplitterRunning);
				Splitter.OnBusy += new Busy(SplitterBusy);
				Splitter.OnTimer1Header += new HeaderHandler(OnHeader);
				Splitter.OnStopFooter += new FooterHandler(OnStopFooter);
				measurementChanged += new MeasurementChanged(executeCommand);

				Outputs.Initialize();
				Settings.Initialize();

				Splitter.OnTimer2Footer += new FooterHandler(FooterTimer2);
				Splitter.OnTimer0Footer += new FooterHandler(FooterTimer0);
				Splitter.OnTimer3Footer += new FooterHandler(FooterSlow );
				Splitter.OnTimer3Footer += new FooterHandler(PresetTimeCheck);
				Splitter.OnBufferOverrun += new BufferOverrunHandler(BufferOverrunInFrontend);
				

				cpbBandsChanged += new CPBBandsChanged(BandsChanged);
				OnCPBBandsChanged(((SettingsCPB)Settings).FirstBandIndex, ((SettingsCPB)Settings).NoOfBands, 
					((SettingsCPB)Settings).Bandwidth, ((SettingsCPB)Settings).OctaveBase);
				// Signalled only after all handlers are attached and the first band layout has
				// been announced.
				Splitter.getDataEvent.Set();

				initialize = false;
			}		
		}


		internal override void InitializeSettings()
		{
			Settings = new SettingsCPB();
		}

		internal override void InitializeOutputs()
		{
			Outputs = new OutputsCPB();
		}
		

		/// <summary>
		/// Starts the internal measurement state machine using a start/stop sequence
		/// </summary>
		public override void Start()
		{
			bool start=false;
			lock(this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				// Sends a plain start and sets no settling time, unlike FrontendRT.Start.
				start = NewMeasurementInput(msI.start);
			}
			if (start)
				WaitDone();
		}


		/// <summary>
		/// Resets the internal measurement state machine
		/// </summary>
		public override void Reset()
		{
			lock(this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				// ResetMeasurement sleeps 200 ms while this lock is held.
				ResetMeasurement();
				OnMeasurementChanged(measurementDescState.resetDesc);
			}
		}
		internal virtual void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase)
		{
			AxisType t = AxisType.CPB2;
			// An octaveBase of 2 gives a base-2 CPB axis; any other value a base-10 one.
			if(octaveBase == 2)
				t = AxisType.CPB2;
			else
				t = AxisType.CPB10;
			AxisDescriptor o = new AxisDescriptor(DataDescriptorCategory.Axis,0, 
				0, t, 
				firstBandIndex, bandwidth, noOfBands);
			OnExecuteCommand(CommandType.AxisDescriptor, o);
		}

		/// <summary>Delegate used when something changes in anything but the time channels.</summary>
		public delegate void CPBBandsChanged(int firstBandIndex, int noOfBands, int bandWidth, int octaveBase);
		private CPBBandsChanged cpbBandsChanged;
		internal void OnCPBBandsChanged(int firstBandIndex, int noOfbands, int bandwidth, int octaveBase)
		{
			if(cpbBandsChanged != null)
				cpbBandsChanged(firstBandIndex, noOfbands, bandwidth, octaveBase);
		}

		internal override bool Stacked
		{
			get
			{
				return base.Stacked;
			}
			set
			{
				// The base value is stored first, then the DSP result parameters are written. True
				// and false write different sets.
				base.Stacked=value;
				if(value)
				{
					SetupInterface.SetDspPar("Par_MeR1" , 0xFF2FFF);
					SetupInterface.SetDspPar("Par_MeR2" , 0xFF27FF);
					SetupInterface.SetDspPar("Par_MePau", 0x8993FF);
					SetupInterface.SetDspPar("Par_MeL1" , 0x809000);
					SetupInterface.SetDspPar("Par_MeL2" , Header_Mask);
				}
				else
				{
					SetupInterface.SetDspPar("Par_MeR1" , 0xFFBFFF);
					SetupInterface.SetDspPar("Par_MeR2" , 0xFF27FF);
					SetupInterface.SetDspPar("Par_MePau", 0x8993FF);
					SetupInterface.SetDspPar("Par_MeL1" , 0xFFBFFF);
					SetupInterface.SetDspPar("Par_MeL2" , 0xFF27FF);
				}
			}
		}
		/// <summary>
		/// Synchronized accessors lock this instance, the same lock that lock(this) takes
		/// elsewhere.
		/// </summary>
		public event CPBBandsChanged OnCPBBandsChangedEvent	//just for use in this class
		{
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]	
			add
			{            
				cpbBandsChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]	
			remove
			{            
				cpbBandsChanged -= value;
			}
		}


		/// <summary>Finalizes current instance.</summary>
		~FrontendCPB()
		{
			Dispose(false);
		}

		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		public override void Dispose()
		{
			// Both the finalizer path and this path reach base.Dispose. Only this path passes
			// true, so only this path sets disposed.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		bool disposed = false;
		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}

	/// <summary>Front-end control object for 2270 in CPB mode.</summary>
	public class FrontendCPBLight : FrontendCPB
	{
		/// <summary>Constructor, opens the hardware and reads the calibration.</summary>
		public FrontendCPBLight(string name, bool Instrument2270):base(name, Instrument2270)
		{

		}

		internal override void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase)
		{
			AxisType t = AxisType.CPB2;
			if(octaveBase == 2)
				t = AxisType.CPB2;
			else
				t = AxisType.CPB10;
			// The axis gets one band fewer than reported, so a noOfBands of 10 gives 9.
			AxisDescriptor o = new AxisDescriptor(DataDescriptorCategory.Axis,0, 
				0, t, 
				firstBandIndex, bandwidth, noOfBands-1);
			OnExecuteCommand(CommandType.AxisDescriptor, o);
		}
		internal override void InitializeSettings()
		{
			Settings = new SettingsLight();
		}
	
		/// <summary>Finalizes current instance.</summary>
		~FrontendCPBLight()
		{
			Dispose(false);
		}

		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		public override void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}
		bool disposed = false;
		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}

	/// <summary>Front-end control object for 2270 for internal logging.</summary>
	public class FrontendLogging : FrontendCPB
	{
		internal Int64 logTime;
		internal bool syncWithClock;
		internal Int64 startDateTimeInSec;
		internal bool syncLoggingPeriodsWithClock;
		internal Int64 totalLogTime = -1;
		internal Int64 logRate = 10;
		private bool initialize = true;

		/// <summary>Constructor, opens the hardware and reads the calibration.</summary>
		public FrontendLogging(string name, bool Instrument2270):base(name, Instrument2270)
		{
			logTime = 0;
			totalLogTime = -1;
		}

		/// <summary>Initializes the frontend processing unit and prepares it for measurement.</summary>
		public override void Initialize()
		{
			// base.Initialize takes its own lock and attaches the CPB handlers. The flag here is
			// separate from the base one, so ResetLoggingCheck is attached only once.
			base.Initialize();
			if(!initialize) //As we don't want to add event handling when we are already initialized
			{
				// Re-initializing clears the logging counters. The -1 keeps paused ticks from
				// counting until a new start state is handled.
				logTime = 0;
				totalLogTime = -1;
				return;
			}
			// Same footer as FooterSlow and PresetTimeCheck, so logging counts at the same rate as
			// the preset-time check.
			Splitter.OnTimer3Footer += new FooterHandler(ResetLoggingCheck);
			initialize = false;
		}

		internal override void InitializeSettings()
		{
			Settings = new SettingsLogging();
		}

		internal override void InitializeOutputs()
		{
			Outputs = new OutputsLogging();
		}

		/// <summary>
		/// Starts the internal measurement state machine using a start/stop sequence
		/// </summary>
		public override void Start()
		{
			bool start=false;
			lock(this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				// The counters are cleared under the lock. totalLogTime stays at -1 until
				// executeCommand handles the start state.
				logTime = 0;
				totalLogTime = -1;
				start = NewMeasurementInput(msI.start);
			}
			if (start)
				WaitDone();
		}

		/// <summary>
		/// Resets the internal measurement state machine
		/// </summary>
		public override void Reset()
		{
			lock(this)
			{
				presetTimeCounter = 0;
				presetTimeReached = false;
				presetTimeCounter = 0;
				presetTimeReached = false;
				logTime = 0;
				totalLogTime = -1;
				ResetMeasurement();
				OnMeasurementChanged(measurementDescState.resetDesc);
			}
		}

		/// <summary>Start value of Date and Time
		/// Make it possible to start the nBox's clock according to the PC's clock
		/// </summary>
		public override DateTimeZone startDateTime
		{
			get
			{
				DateTimeZone DTZ;
				lock(this)
				{
					DTZ = locStartDateTime;
				}
				return DTZ;
			}
			set
			{
				lock(this)
				{
					locStartDateTime = value;  // locStartDateTime is equal to the basic locStartDateTime but the extra steps needed is handled internal in "SetupInterface.cs"
					DateTime DT = locStartDateTime.ToLocalTime();
					// Seconds since local midnight; the date is dropped. For 10:20:05 this gives
					// 36000 + 1200 + 5 = 37205. The range is 0 to 86399.
					startDateTimeInSec = (DT.Hour * 3600) + (DT.Minute * 60) + DT.Second;

				}
			}
		}

		/// <summary>
		/// Called once per Timer3 footer. Each call counts as one second, because totalLogTime is
		/// added to startDateTimeInSec below. logRate must not be zero, since both branches take a
		/// remainder by it.
		/// </summary>
		protected virtual void ResetLoggingCheck(short DspState)
		{
			bool resetLogging = false;
			switch((FrontendBase.DspState)DspState)
			{
				case FrontendBase.DspState.Running:
					totalLogTime++;
					logTime++;
					resetLogging = false;
					if (syncWithClock)
					{
						// Boundaries follow the clock. With startDateTimeInSec 37205 (10:20:05)
						// and logRate 10, the first reset comes at totalLogTime 5 (10:20:10) and
						// then every 10 ticks. A short first interval is expected.
						Int64 time = startDateTimeInSec + totalLogTime;
						if ((time % logRate) == 0)
							resetLogging = true;
					}
					else
					{
						// Without clock sync, intervals count from the start. With logRate 10,
						// resets come after logTime ticks 10, 20 and 30.
						if ((logTime % logRate) == 0)
							resetLogging = true;
					}
					if (resetLogging)
					{
						// Only logTime restarts after a reset. totalLogTime keeps running, so the
						// clock position stays right across intervals.
						logTime = 0;
						OnExecuteCommand(CommandType.ResetLogging, null);
					}
					break;

				// While paused, both counters still advance, so later boundaries keep their place
				// on the clock. A totalLogTime of -1 means no start state has been handled since
				// Start, Reset or Initialize. In that case nothing is counted and no reset is
				// sent.
				case FrontendBase.DspState.InPause:
					if (totalLogTime != -1)
						totalLogTime++;
					if (totalLogTime != -1 && logTime >= 0)
					{
						logTime++;
						resetLogging = false;

						if (syncWithClock)
						{
							Int64 time = startDateTimeInSec + totalLogTime;
							if ((time % logRate) == 0)
								resetLogging = true;
						}
						else
						{
							if ((logTime % logRate) == 0)
								resetLogging = true;
						}

						if (resetLogging)
						{
							logTime = 0;
							OnExecuteCommand(CommandType.ResetLogging, null);
						}
					}
					break;
			}
		}

		/// <summary>Returns or sets the log rate.
		/// 
		/// </summary>
		public virtual Int64 LogRate
		{
			get
			{
				Int64 logRate;
				lock(this)
				{
					logRate = this.logRate;
				}
				return logRate;
			}
			set
			{
				lock(this)
				{
					logRate = value;
					// syncWithClock is recomputed here and in SyncLoggingPeriodsWithClock, so the
					// two can be set in either order.
					syncWithClock = SyncWithClock(logRate);
				}
			}
		}

		/// <summary>
		/// Returns true only while syncLoggingPeriodsWithClock is set and logRate is one of the
		/// listed values. Below one hour, each accepted rate divides 3600 evenly, so boundaries
		/// land on the same clock positions every hour. Any other rate falls back to counting from
		/// the start.
		/// </summary>
		internal override bool SyncWithClock(Int64 logRate)
		{
			// The internal clock is used when syncing with the real clock
			if (syncLoggingPeriodsWithClock == false)
				return false;

			if (logRate < 60)
			{
				if (logRate == 1 || logRate == 2 || logRate == 3 || logRate == 4 || logRate == 5 || logRate == 6 || logRate == 10 || logRate == 12 || logRate == 15 || logRate == 20 || logRate == 30)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (logRate < 3600)
			{
				if (logRate == 60 || logRate == 120 || logRate == 180 || logRate == 240 || logRate == 300 || logRate == 360 || logRate == 600 || logRate == 720 || logRate == 900 || logRate == 1200 || logRate == 1800)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				if (logRate == 3600 || logRate == 7200 || logRate == 10800 || logRate == 14400 || logRate == 18000 || logRate == 21600 || logRate == 28800 || logRate == 36000 || logRate == 43200 || logRate == 54000 || logRate == 64800 || logRate == 72000 || logRate == 86400)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		internal virtual bool SyncLoggingPeriodsWithClock
		{
			get
			{
				bool retVal;
				lock(this)
				{
					retVal = syncLoggingPeriodsWithClock;
				}
				return retVal;
			}
			set
			{
				lock(this)
				{
					syncLoggingPeriodsWithClock = value;
					syncWithClock = SyncWithClock(logRate);
				}
			}
		}

		internal override void executeCommand(measurementDescState newState)
		{
			switch (newState)
			{
				case measurementDescState.continueDesc:
					OnExecuteCommand(CommandType.Continue, null);
					break;
				case measurementDescState.startDesc:
					
					// The start time is rounded to the nearest whole second.
					// On Start the clock is automatically read from PC. The log should/could start immediatelly after start. The time for the first log entry is then 0, 0, 0, 0000, 0000. Without this argument the applicaiton will tell us start later than the log begin. Looking funny when the log area is direct assigned in the loaded data view.
					DateTime rightNow = DateTime.UtcNow;
					// There are 10,000,000 ticks per second. A fraction under half a second rounds
					// down, and exactly half or more rounds up. So 12:00:00.4 becomes 12:00:00,
					// and 12:00:00.5 becomes 12:00:01.
					long fraction = rightNow.Ticks % TimeSpan.TicksPerSecond;

					if (fraction < (TimeSpan.TicksPerSecond / 2))
					{
						rightNow = rightNow.AddTicks(-fraction);
					}
					else
					{
						rightNow = rightNow.AddTicks(TimeSpan.TicksPerSecond - fraction);
					}
					

					// Assigned through the property, so startDateTimeInSec is updated before the
					// counters are zeroed and the Start command is sent.
					startDateTime = new DateTimeZone(rightNow, BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive);
					// Set to zero, not -1, so ResetLoggingCheck counts from here, including paused
					// ticks.
					totalLogTime = 0;
					logTime = 0;

					OnExecuteCommand(CommandType.Start, Splitter.DSPTime);
	
					break;
				case measurementDescState.stopDesc:
					OnExecuteCommand(CommandType.Stop, null);
					break;
				case measurementDescState.backEraseDesc:
					OnExecuteCommand(CommandType.BackErase, null);
					break;
				case measurementDescState.resetDesc:
					OnExecuteCommand(CommandType.Reset, null);
					break;
			}
		}

		/// <summary>Finalizes current instance.</summary>
		~FrontendLogging()
		{
			Dispose(false);
		}

			/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		public override void Dispose()
		{
			// Both the finalizer path and this path reach base.Dispose. Only this path passes
			// true, so only this path sets disposed.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		private bool disposed = false;
		/// <summary>Disposes resources allocated by an instance of 2270 Frontend.</summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}


}
