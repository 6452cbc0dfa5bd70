/*
 * Runs a built-in self test of a two-channel analogue frontend through a hardware wrapper: Run
 * initializes the frontend, InternalTest runs a calibration and then a fixed sequence of
 * measurement steps, and Run finally switches the tacho off and tears the setup down. Each step
 * configures inputs, gain, high-pass filter and generator, waits for settling, starts a DSP
 * measurement, sleeps, then decodes the DSP byte stream and checks both channel levels against an
 * expected value and tolerance. GetNewData fills the shared BufferData and BufferLength, and
 * EvaluateData turns them into levels using the ReadoutAdjust corrections. Steps rely on settings
 * left by earlier ones, starting with the full path setup in loopback1, so their order matters.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// Implements ITestCaseImpl through Name and Run; every other member is a protected or private
	/// helper or test step sharing one frontend wrapper and one decoded measurement buffer.
	/// </summary>
	internal class FrontendTest : ITestCaseImpl
	{
		/// <summary>
		/// Returned by Name and written to the report as the Started and Finished entries that
		/// bracket the whole run.
		/// </summary>
		private static string name = "FrontendTest";

		/// <summary>
		/// Only obtains the wrapper; no hardware is touched until Run calls InitSetup.
		/// </summary>
		public FrontendTest()
		{
			fe = FrontendWrapperFactory.CreateWrapper();
		}

        public virtual string Name
        {
            get
            {
                return name;
            }
        }

		/// <summary>
		/// Logs Started, initializes the frontend from the DSP directory and, only if that
		/// succeeds, runs the test sequence and then switches the tacho off and kills the setup;
		/// Finished is logged in every case. A failed InitSetup therefore skips both the tests and
		/// KillSetup.
		/// </summary>
		public virtual void Run(ITestReport testReport, AbortCallback abortCallback)
		{
			// Log test start
			testReport.Log(TestResult.Started, name);

			//Init Setup
			bool pass = false;
			try
			{				
                fe.InitSetup("\\Flash Disk\\BKAPPS\\BasicEnv\\Dsp\\");

				testReport.Log(TestResult.Passed, "Frontend initialized successfully");
                pass = true;
			}
            catch (Exception ex)
			{
                testReport.Log(TestResult.Failed, "Could not initialize frontend: " + ex.Message);
			}

            // pass becomes true only when InitSetup returned without throwing.
            if (pass)
			{
				// Allocated before the first GetNewData call because GetNewData copies decoded
				// frames into this array.
				BufferData = new CBuffer[_MAX_BUFFER];
                //Global variable Initialisation
                DspDataReady = false;
                //Start tests
                InternalTest(testReport, abortCallback);

                //Kill setup
				try
				{
                    // TachoOff catches and logs its own failure, so KillSetup is still attempted
                    // afterwards; this teardown also runs when InternalTest returned early on
                    // abort.
                    this.TachoOff(testReport);
					fe.KillSetup();
					testReport.Log(TestResult.Passed, "Frontend deinitialized successfully");
				}
                catch (Exception ex)
				{
                    testReport.Log(TestResult.Failed, "Could not deinitialize frontend: " + ex.Message);
				}
			}

			// Log test end
			testReport.Log(TestResult.Finished, name);
		}

		# region Private members

		/// <summary>
		/// Measurement IDs for channel 2 are those of channel 1 plus 32, so with ID 6 EvaluateData
		/// looks for 6 on channel 1 and 38 on channel 2.
		/// </summary>
		const int Channel2Offset = 32;

		/// <summary>
		/// Capacity in bytes of the raw DSP read and in records of the decoded arrays; loopback1
		/// also writes it into slot 3 of Par_TiPre.
		/// </summary>
		protected const int _MAX_BUFFER = 1000;
		/// <summary>
		/// Single-bit masks paired with measurement IDs in ReturnMeasurementMaskID; MIN_I_MASK
		/// (256) also serves in GetNewData as the multiplier for a high byte.
		/// </summary>
		const int INST_F_MASK = 1;
		const int MIN_F_MASK = 2;
		const int MAX_F_MASK = 4;
		const int INST_S_MASK = 8;
		const int MIN_S_MASK = 16;
		const int MAX_S_MASK = 32;
		const int LEQ_MASK = 64;
		const int INST_I_MASK = 128;
		const int MIN_I_MASK = 256;
		const int MAX_I_MASK = 512;
		const int LIM_MASK = 1024;
		const int PEAK_MASK = 2048;
		const int OVERLOAD_MASK = 4096;

		/// <summary>
		/// HEADER and FOOTER are compared with a record's ID byte after it is masked with I2C; a
		/// header opens a frame and a footer closes it.
		/// </summary>
		const int HEADER = 124; // '|'
		const int FOOTER = 125; // '}'
		const int ULAN = 126;	// '~'
		/// <summary>
		/// Used as a 0x7F mask that clears the top bit of each ID byte and of the first timer byte.
		/// </summary>
		const int I2C = 127;

		/// <summary>
		/// Created in the constructor; every hardware and DSP access goes through it.
		/// </summary>
		protected IFrontendWrapper fe;

		/// <summary>
		/// Set when a footer closes a non-empty frame; cleared in Run and by StartMeasure, so true
		/// means a frame arrived since the last measurement start.
		/// </summary>
		protected bool DspDataReady;
		/// <summary>
		/// One decoded DSP record: 7-bit ID, signed 16-bit value and the timer taken from the most
		/// recent header.
		/// </summary>
		protected struct CBuffer
		{
			public byte BufferID;
			public int BufferValue;
			public long BufferTimer;
		}
		/// <summary>
		/// BufferLength counts the valid entries in BufferData. ReadoutAdjust values are added to
		/// the raw value before scaling by 1/100; they start at 1385 and are replaced by
		/// Calibration and again by Hz5.
		/// </summary>
		int BufferLength, ReadoutAdjust1 = 1385, ReadoutAdjust2 = 1385;
		/// <summary>
		/// Subtracted from the scaled channel results in EvaluateData.
		/// </summary>
		int DspGain1, DspGain2;
		protected CBuffer[] BufferData;
		/// <summary>
		/// Reads up to _MAX_BUFFER bytes from the DSP, with Num coming back as the byte count, and
		/// parses them as 3-byte records of high byte, low byte and ID. Records between a header
		/// and a footer collect in TempBuffer and each footer publishes them to BufferData. Returns
		/// false on an exception or an empty read, otherwise DspDataReady, which may still be true
		/// from a frame received earlier since the last StartMeasure.
		/// </summary>
		protected bool GetNewData(ITestReport testReport)
		{
			int Num = _MAX_BUFFER;
			byte[] DspData = new byte[_MAX_BUFFER];
			CBuffer[] TempBuffer = new CBuffer[_MAX_BUFFER];
			int m=0;
			bool InDspBuffer = false;
			try
			{
				fe.ReadDspResult(DspData, ref Num);
			}
			catch(Exception ex)
			{
                testReport.Log(TestResult.Failed, "GetNewData Error: " + ex.Message);
				return false;
			}

			// Nothing was read, so no new frame; BufferData and BufferLength stay as they were.
			if(Num==0)
			{
				return false;
			}

			// A negative count skips parsing and falls through to return the current DspDataReady.
			if(Num>0)
			{
				byte Result;
				long Timer = 0;
				short Value;
				int i,j;

				try
				{
					i=0;
					m=0;
					while(i < Num)
					{
						// Builds a signed 16-bit big-endian value because the short wraps on the
						// multiply: bytes 0x02,0x67 give 512+103 = 615, 0x80,0x00 give -32768 and
						// 0xFF,0xFF give -256+255 = -1.
						Value = Convert.ToInt16(DspData[i++]);
						Value*= MIN_I_MASK;
						Value+= DspData[i++];
						
						// The top bit of the ID byte is dropped, so only IDs 0 to 127 are
						// distinguished.
						Result = Convert.ToByte(DspData[i++] & I2C);

						//Header
						if(Result == HEADER)
						{
							// A header record is followed by three timer bytes, the first masked
							// to 7 bits; 0x01,0x02,0x03 give 65536+512+3 = 66051. If the header is
							// the last record read, Timer is left unchanged.
							if(i<Num)
							{
								DspData[i] &= I2C;
								Timer = DspData[i] * 65536 + DspData[i+1]*MIN_I_MASK + DspData[i+2];
								i+= 3;
							}
							// The header record itself is not stored; only the records after it
							// are collected.
							InDspBuffer = true;
						}
						else
						{
							//Footer
							if(Result == FOOTER)
							{
								// The footer record is not stored because InDspBuffer is already
								// false when checked below. m keeps counting after the copy, so a
								// second frame within the same read is published together with the
								// first.
								InDspBuffer = false;
								BufferLength = 0;
								for(j=0;j<m;j++)
									BufferData[j] = TempBuffer[j];
								BufferLength = m;
								if(BufferLength > 0)
									DspDataReady = true;
							}

							if(InDspBuffer)
							{
								TempBuffer[m].BufferID		= Result;
								TempBuffer[m].BufferValue	= Value;
								TempBuffer[m].BufferTimer	= Timer;
								m++;
								// After 1000 collected records the index wraps to 0 and the oldest
								// entries are overwritten.
								if(m == _MAX_BUFFER) m=0;
							}
						}
					}
				}
				catch(Exception ex)
				{
                    // Any out-of-range index from a truncated record ends parsing here and returns
                    // false, even if a footer earlier in this read already set DspDataReady.
                    testReport.Log(TestResult.Failed, "GetNewData  Error: " + ex.Message);
					return false;
				}
			}

			return DspDataReady;
		}

		/// <summary>
		/// Fetches the latest frame and, if one is ready, scales the entries for selection index 0
		/// (ID 6) of both channels into Result1 and Result2. When no frame is ready or an ID is
		/// absent the caller's values are left untouched, which is why the steps preset 200 so a
		/// missing reading fails the range check.
		/// </summary>
		protected void EvaluateData(ITestReport testReport, ref double Result1, ref double Result2)
		{
			if(GetNewData(testReport))
			{
				int Mask, ID1, ID2, SelectedIndex;
                SelectedIndex = 0;
                // Both calls use index 0, so ID1 and ID2 are both 6; the Mask output is not used
                // here.
                ReturnMeasurementMaskID(SelectedIndex, out Mask, out ID1);
                ReturnMeasurementMaskID(SelectedIndex, out Mask, out ID2);
				
				bool Found = false;
				// The loop visits all BufferLength entries, so when an ID occurs more than once
				// its last occurrence sets the result.
				for(int i=0;i < BufferLength && !Found;i++)
				{
					if(ID1 == BufferData[i].BufferID)
					{
						// Example: value 615 with ReadoutAdjust1 1385 gives (615+1385)/100 = 20.0,
						// then DspGain1 is subtracted; the sum is converted to double first, so
						// the division is not integer division.
						Result1	= Convert.ToDouble(BufferData[i].BufferValue + ReadoutAdjust1) /100 - DspGain1;
                        testReport.Log(TestResult.Information, "Result1 " + Result1);
                    }
					if((ID2+Channel2Offset) == BufferData[i].BufferID)
					{
						Result2 = Convert.ToDouble(BufferData[i].BufferValue + ReadoutAdjust2) /100 - DspGain2;
                        testReport.Log(TestResult.Information, "Result2 " + Result2);
                    }
				}
			}
		}

		/// <summary>
		/// Maps a selection index 0 to 10 to its record ID and mask; any other index yields -1 for
		/// both, which matches no stored ID since those are 0 to 127.
		/// </summary>
		protected void ReturnMeasurementMaskID(int SelectedIndex, out int Mask, out int ID)
		{
			int R_ID=-1;
			int R_Mask=-1;

			switch (SelectedIndex)
			{
				case 0:		//"Linear/Peak"
					R_ID=6;
					R_Mask=LEQ_MASK;
					break;
				case 1:		//"Inst Fast"
					R_ID=0;
					R_Mask=INST_F_MASK;
					break;
				case 2:		//"Inst Slow"
					R_ID=3;
					R_Mask=INST_S_MASK;
					break;
				case 3:		//"Inst Impulse"
					R_ID=7;
					R_Mask=INST_I_MASK;
					break;
				case 4:		//"Min Fast"
					R_ID=1;
					R_Mask=MIN_F_MASK;
					break;
				case 5:		//"Min Slow"
					R_ID=4;
					R_Mask=MIN_S_MASK;
					break;
				case 6:		//"Min Impulse"
					R_ID=8;
					R_Mask=MIN_I_MASK;
					break;
				case 7:		//"Max fast"
					R_ID=2;
					R_Mask=MAX_F_MASK;
					break;
				case 8:		//"Max slow"
					R_ID=5;
					R_Mask=MAX_S_MASK;
					break;
				case 9:		//"Max impulse"
					R_ID=9;
					R_Mask=MAX_I_MASK;
					break;
				case 10:		//"Overload"
					R_ID=12;
					R_Mask=OVERLOAD_MASK;
					break;
			}

			Mask = R_Mask;
			ID= R_ID;
		}
		/// <summary>
		/// Writes the combined time and RMS reset bits to Par_Mode, clears the ready flag and
		/// length so only frames from this measurement count, then writes 0 to start. The reset
		/// values are added, so they act as combined flags only if they share no bits.
		/// </summary>
		protected void StartMeasure()
		{
			int Mask;
			int Con_Start = 0;
			int Con_Reset = 0;

			fe.GetDspCon("ConMTimeReset", out Mask);				
			Con_Reset = Mask;
						
			fe.GetDspCon("ConMRMSReset", out Mask);
			Con_Reset += Mask;
			
			fe.SetDspPar("Par_Mode", Con_Reset);
			DspDataReady = false;
			BufferLength = 0;
			fe.SetDspPar("Par_Mode", Con_Start);
		}
		/// <summary>
		/// Writes the stop value to Par_Mode; every step calls it after EvaluateData, so readings
		/// come from the still-running measurement.
		/// </summary>
		protected void StopMeasure()
		{
			int Mask;
			int Con_Stop=0;
			fe.GetDspCon("ConMStop", out Mask);				
			Con_Stop = Mask;
			fe.SetDspPar("Par_Mode", Con_Stop);
		}
		/// <summary>
		/// Runs the internal calibration, sets each channel's dBV reference to 0, then reads each
		/// channel's dB correction into ReadoutAdjust. If any call throws, the later calls are
		/// skipped and the ReadoutAdjust fields keep their previous values.
		/// </summary>
		protected void Calibration(ITestReport testReport)
		{
			try
			{
				fe.DoInternalCalibration();
				fe.SetCalibrationRelTodBV(TChannels.Ch1, 0);
				fe.SetCalibrationRelTodBV(TChannels.Ch2, 0);

				fe.GetdBCorrection(TChannels.Ch1, out ReadoutAdjust1);
				fe.GetdBCorrection(TChannels.Ch2, out ReadoutAdjust2);
			}
            catch (System.Exception ex)
            {
                testReport.Log(TestResult.Failed, "DoInternalCalibration failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Writes TachoEnable only when it currently reads On.
		/// </summary>
		protected void TachoOff(ITestReport testReport)
		{
			try
			{
				if(fe.TachoEnable == TOnOff.EOn)
					fe.TachoEnable = TOnOff.EOff;
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "Set Tacho off failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Blocks for the settling time the wrapper reports in milliseconds; if fetching it throws,
		/// the failure is logged and no wait happens.
		/// </summary>
		protected void DoSettling(ITestReport testReport)
		{
			int settlTime = 0;
			try
			{
				fe.GetSetttlingTime(out settlTime);
				testReport.Log(TestResult.Information, "SetttlingTime " + settlTime + "ms");
				System.Threading.Thread.Sleep(settlTime);
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "GetSetttlingTime failed: " + ex.Message);
			}
		}


		/// <summary>
		/// First measurement step and the only one that sets up the whole signal path: channel and
		/// converter power, tacho, generator, DSP switch routing and measurement parameters. Later
		/// steps change only inputs, gain, filters and generator values, so they depend on this
		/// running first. Both channels must read within 0.05 of 0.
		/// </summary>
		protected void loopback1(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.05;			
			//Set power on to both analogue channels
			try
			{
				fe.SetChPower(TChannels.Ch1, TOnOff.EOn);
				fe.SetChPower(TChannels.Ch2, TOnOff.EOn);
				//Set Powerbridge on
				fe.ADCPower = TOnOff.EOn;
				fe.DACPower = TOnOff.EOn;

				//Set ULan off
				fe.uLanPower = TOnOff.EOff;

				//Set tacho on
				if(fe.TachoEnable == TOnOff.EOff)
					fe.TachoEnable = TOnOff.EOn;

				fe.SetCIC(TChannels.Ch1, TOnOff.EOff);
				fe.SetCIC(TChannels.Ch2, TOnOff.EOff);
								
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz5);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz5);
				fe.SetGain(TChannels.Ch1, TGain.Gain10dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain10dB);
				fe.AuxOut = TOnOff.EOff;
				fe.PolVolt = TOnOff.EOff;
                fe.uLanSelect = TuLanSelector.Direct1; 
				fe.TachoTrigLevelInt  = 10500;
				fe.TachoHysteresisInt = 50;

				// Start Generator
				fe.SetDspPar("Par_GenF", 	349525);
				fe.SetDspPar("Par_GenP", 	12582912);
				fe.SetDspPar("Par_GenGC", 	8388607);
				fe.SetDspPar("Par_GenGS", 	0);

				// The generator cosine drives a single analogue output; the other three are fed
				// zero.
				fe.SetDspSwi("Swi_AnaOL1", "NodGenCos");
				fe.SetDspSwi("Swi_AnaOL2", "NodZero");
				fe.SetDspSwi("Swi_AnaOR1", "NodZero");
				fe.SetDspSwi("Swi_AnaOR2", "NodZero");
                
				fe.SetDspSwi("Swi_WFilL", "NodAnaIL");
				fe.SetDspSwi("Swi_WFilR", "NodAnaIR");

				fe.SetDspSwi("Swi_DetL1", "NodFilLL");
				fe.SetDspSwi("Swi_DetL2", "NodFilLL");
				fe.SetDspSwi("Swi_DetPL", "NodFilLL");
				fe.SetDspSwi("Swi_DetR1", "NodFilLR");
				fe.SetDspSwi("Swi_DetR2", "NodFilLR");
				fe.SetDspSwi("Swi_DetPR", "NodFilLR");
				fe.SetDspSwi("Swi_BPFL", "NodFilLL");
				fe.SetDspSwi("Swi_BPFR", "NodFilLR");
				// Slots 0 to 2 of Par_TiPre and Par_MeSET are zeroed and only slot 3 receives
				// values.
				fe.SetDspParArray("Par_TiPre", 0, 0);
				fe.SetDspParArray("Par_MeSET", 0, 0);
				fe.SetDspParArray("Par_TiPre", 1, 0);
				fe.SetDspParArray("Par_MeSET", 1, 0);
				fe.SetDspParArray("Par_TiPre", 2, 0);
				fe.SetDspParArray("Par_MeSET", 2, 0);
				fe.SetDspParArray("Par_TiPre", 3, _MAX_BUFFER);
				fe.SetDspParArray("Par_MeSET", 3, 8388672);
				fe.SetDspPar("Par_MeL1", 8388672); //MeasF
				fe.SetDspPar("Par_MeL2", 0);//MeasS
				fe.SetDspPar("Par_MeR1", 8388672);//MeasF
				fe.SetDspPar("Par_MeR2", 0);//MeasS			
				fe.SetDspPar("Par_MePau", 0);
			}
			catch(Exception ex)
			{
				// After a setup failure the tacho is switched off and the error logged, but the
				// measurement block below still runs on whatever settings were applied.
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"Internal 2\r\n channel loopback\" failed: " + ex.Message);
			}
			try
			{
				// 200 lies far outside every tolerance, so a reading that never arrives fails the
				// check.
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				// Fixed wait before reading; the gain, filter and DC steps wait 3100 ms and the
				// cross steps 2100 ms.
				Thread.Sleep(1200);
				EvaluateData(testReport, ref Result1, ref Result2);
				StopMeasure();
	
				// Passes only when both channels lie in -0.05 to 0.05 inclusive.
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "Internal 2 channel loopback\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "Internal 2 channel loopback Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "Internal 2 channel loopback\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Switches both channels to 0 dB gain at full generator gain and expects about -10 on
		/// each; everything else from loopback1 stays in place.
		/// </summary>
		protected void Gain0(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.05;
            double TestGain = -10;
			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz5);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz5);
				fe.SetGain(TChannels.Ch1, TGain.Gain0dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain0dB);
				fe.SetDspPar("Par_GenGC", 	8388607);
				fe.SetDspPar("Par_GenGS", 	0);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"gain 0dB" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(3100);
				EvaluateData(testReport, ref Result1, ref Result2);
                // Subtracting -10 adds 10: a raw -10.03 becomes -0.03 and passes, while an
                // untouched 200 becomes 210 and fails.
                Result1 -= TestGain;
                Result2 -= TestGain;
                StopMeasure();
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "Test of " + "gain 0dB" + " failed\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "gain 0dB" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "Gain 0dB"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Sets 20 dB gain with a lower Par_GenGC; each channel must read within 0.05 of 0.
		/// </summary>
		protected void Gain20(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.05;
			double TestGain = 0;
			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz5);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz5);
				fe.SetGain(TChannels.Ch1, TGain.Gain20dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain20dB);
				fe.SetDspPar("Par_GenGC", 	2652710);
				fe.SetDspPar("Par_GenGS", 	0);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"gain 20dB" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(3100);
				EvaluateData(testReport, ref Result1, ref Result2);
                // With TestGain 0 these subtractions leave the values unchanged.
                Result1 -= TestGain;
                Result2 -= TestGain;
                StopMeasure();
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "Test of " + "gain 20dB" + " failed\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "gain 20dB" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "Gain 20dB"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Sets 30 dB gain with a still lower Par_GenGC; each channel must read within 0.05 of 0.
		/// </summary>
		protected void Gain30(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.05;	
			double TestGain = 0;
			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz5);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz5);
				fe.SetGain(TChannels.Ch1, TGain.Gain30dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain30dB);
				fe.SetDspPar("Par_GenGC", 	838861);
				fe.SetDspPar("Par_GenGS", 	0);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"gain 30dB" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(3100);
				EvaluateData(testReport, ref Result1, ref Result2);
                Result1 -= TestGain;
                Result2 -= TestGain;
                StopMeasure();
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "Test of " + "gain 30dB" + " failed\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "gain 30dB" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "Gain 30dB"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns both channels to 10 dB gain and full generator gain, puts channel 2's filter on
		/// Cross and channel 1's on 5 Hz; both must read within 0.05 of 0.
		/// </summary>
		protected void cross1to2(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.05;
			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetGain(TChannels.Ch1, TGain.Gain10dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain10dB);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz5);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Cross);
				fe.SetDspPar("Par_GenGC", 	8388607);
				fe.SetDspPar("Par_GenGS", 	0);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"ch1 to ch2 cross\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(2100);
				EvaluateData(testReport, ref Result1, ref Result2);
				StopMeasure();
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "ch1 to ch2 cross" + "\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "ch1 to ch2 cross" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "ch1 to ch2 cross"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Swaps only the filter settings and inherits gain and generator values from cross1to2, so
		/// it has to run after that step.
		/// </summary>
		protected void cross2to1(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.05;
			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Cross);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz5);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"ch2 to ch1 cross" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(2100);
				EvaluateData(testReport, ref Result1, ref Result2);
				StopMeasure();
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "ch2 to ch1 cross" + "\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "ch2 to ch1 cross" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "ch2 to ch1 cross"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Lowers the generator frequency and expects about -3 on each channel within 0.5; a raw
		/// -3.2 becomes -0.2 after adding 3 and passes.
		/// </summary>
		protected void Hz5(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.5;
            double TestGain = -3;

			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.Generator);
				fe.SetInput(TChannels.Ch2, TInputSignal.Generator);
				fe.SetGain(TChannels.Ch1, TGain.Gain10dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain10dB);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz5);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz5);
				fe.SetDspPar("Par_GenF", 	1748);
				fe.SetDspPar("Par_GenP", 	12582912);
				fe.SetDspPar("Par_GenGC", 	8388607);
				fe.SetDspPar("Par_GenGS", 	0);

                // Re-reads the dB corrections after this setup, replacing the Calibration values
                // for this and every later step.
                fe.GetdBCorrection(TChannels.Ch1, out ReadoutAdjust1);
                fe.GetdBCorrection(TChannels.Ch2, out ReadoutAdjust2);
            }
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"5 Hz" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(3100);
				EvaluateData(testReport, ref Result1, ref Result2);
                Result1 -= TestGain;
                Result2 -= TestGain;
				StopMeasure();
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					testReport.Log(TestResult.Failed, "Test of 5 Hz HighPass failed\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "5 Hz" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "5 Hz"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Restores the generator values, zeros Par_KhpfL and Par_KhpfR, and switches both inputs
		/// to VRef with DC coupling; each channel must read within 0.1 of 8.
		/// </summary>
		protected void DC(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=0.1;
			double TestGain = 8;
			try
			{
				fe.SetDspPar("Par_GenF", 	349525);
				fe.SetDspPar("Par_GenP", 	12582912);
				fe.SetDspPar("Par_GenGC", 	8388607);
				fe.SetDspPar("Par_GenGS", 	0);
				Thread.Sleep(200);
				fe.SetDspPar("Par_KhpfL", 	0);
				fe.SetDspPar("Par_KhpfR", 	0);
				fe.SetInput(TChannels.Ch1, TInputSignal.VRef);
				fe.SetInput(TChannels.Ch2, TInputSignal.VRef);
				fe.SetGain(TChannels.Ch1, TGain.Gain10dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain10dB);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.DC);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.DC);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"DC" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				StartMeasure();
				
				Thread.Sleep(3100);
				EvaluateData(testReport, ref Result1, ref Result2);

				// Remove DC-part
				Result1 -= TestGain;
				Result2 -= TestGain;
				StopMeasure();
				
				
				if((Result1 > TestRange) ||
					(Result1 < -TestRange) ||
					(Result2 > TestRange) ||
					(Result2 < -TestRange))
				{
					// Three decimals are used only in this failure message.
					testReport.Log(TestResult.Failed, "Test of DC failed\r\nMeasurments are out of valid range,\r\n ch1=" + Result1.ToString("f3") + " ch2=" +  Result2.ToString("f3") + ", limit=" + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "DC" + " Passed");
				}
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "DC"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Keeps VRef input and the zeroed Par_Khpf values from DC and selects the 0.1 Hz filter.
		/// The check is one-sided: a channel fails if its value minus 8 exceeds -15, so a raw -9
		/// gives -17 and passes while a raw 8 gives 0 and fails.
		/// </summary>
		protected void Hz01(ITestReport testReport)
		{
			double Result1, Result2;
			double TestRange=-15;
			double TestGain=8;
			try
			{
				fe.SetInput(TChannels.Ch1, TInputSignal.VRef);
				fe.SetInput(TChannels.Ch2, TInputSignal.VRef);
				fe.SetGain(TChannels.Ch1, TGain.Gain10dB);
				fe.SetGain(TChannels.Ch2, TGain.Gain10dB);
				fe.SetHpf(TChannels.Ch1, THpfFrequency.Hz01);
				fe.SetHpf(TChannels.Ch2, THpfFrequency.Hz01);
			}
			catch(Exception ex)
			{
				fe.TachoEnable = TOnOff.EOff;
				testReport.Log(TestResult.Failed, "Setup for \"0.1 Hz" + "\" failed: " + ex.Message);
			}
			try
			{
				Result1 = Result2 = 200;
				DoSettling(testReport);
				
				StartMeasure();
				
				Thread.Sleep(3100);
				EvaluateData(testReport, ref Result1, ref Result2);
				
				// Remove DC-part
				Result1 -= TestGain;
				Result2 -= TestGain;
				StopMeasure();

				if((Result1 > TestRange) ||(Result2 > TestRange) )
				{
					testReport.Log(TestResult.Failed, "Test of 0.1 Hz highpass failed\r\nMeasurments are out of valid range,\r\n ch1=" + Result1 + " ch2=" +  Result2 + ", limit < " + TestRange);
				}
				else
				{
					testReport.Log(TestResult.Information, "0.1 Hz" + " Passed");
				}
				// Par_Khpf values are set to 824 only if the block gets here without an exception;
				// otherwise they stay at 0 from DC.
				fe.SetDspPar("Par_KhpfL", 824);
				fe.SetDspPar("Par_KhpfR", 824);
			}
			catch(Exception ex)
			{
				testReport.Log(TestResult.Failed, "0.1 Hz"  + "\r\n failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Runs Calibration and then nine measurement steps in a fixed order, polling the abort
		/// callback after every call except the last; a null callback never aborts. An abort only
		/// returns to Run, which still performs the teardown.
		/// </summary>
		protected void InternalTest(ITestReport testReport, AbortCallback abortCallback)
		{
			testReport.Log(TestResult.Information, "InternalTest");

			Calibration(testReport);
			if(abortCallback != null && abortCallback())
				return;

			loopback1(testReport);
			if(abortCallback != null && abortCallback())
				return;

			Gain0(testReport);
			if(abortCallback != null && abortCallback())
				return;

			Gain20(testReport);
			if(abortCallback != null && abortCallback())
				return;

			Gain30(testReport);
			if(abortCallback != null && abortCallback())
				return;

			cross1to2(testReport);
			if(abortCallback != null && abortCallback())
				return;

			cross2to1(testReport);
			if(abortCallback != null && abortCallback())
				return;

			Hz5(testReport);
			if(abortCallback != null && abortCallback())
				return;

			DC(testReport);
			if(abortCallback != null && abortCallback())
				return;

			Hz01(testReport);
		}


		# endregion
	}
}
