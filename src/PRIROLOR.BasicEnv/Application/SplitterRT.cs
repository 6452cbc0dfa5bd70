using System;
using System.Diagnostics;
using PRIROLOR.BasicEnv.DebugTraces;//SIN-686

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for SplitterRT.
	/// </summary>
	class SplitterRT : SplitterBase
	{
		private enum MeasIds : int
		{
			Header = 124,
			Footer = 125,
			ULan = 126,//SIN-620
			I2C = 127,

			Inst_F_L1 = 0,
			Min_F_L1 = 1,
			Max_F_L1 = 2,
			Inst_S_L1 = 3,
			Min_S_L1 = 4,
			Max_S_L1 = 5,
			Leq_L1 = 6, // Leq_Fast
			Inst_I_L1 = 7,
			Min_I_L1 = 8,
			Max_I_L1 = 9,
			Lim_L1 = 10,
			Peak_L1 = 11,
			Overload_L1 = 12,
			ShortLeq_L1 = 13, // Leq_Impulse
			ShortPeak_L1 = 14,
			ShortOverload_L1 = 15,
			Inst_F_L2 = 16,
			Min_F_L2 = 17,
			Max_F_L2 = 18,
			Inst_S_L2 = 19,
			Min_S_L2 = 20,
			Max_S_L2 = 21,
			Leq_L2 = 22, // Leq_Fast
			Inst_I_L2 = 23,
			Min_I_L2 = 24,
			Max_I_L2 = 25,
			Lim_L2 = 26,
			Peak_L2 = 27,
			Overload_L2 = 28,
			ShortLeq_L2 = 29, // Leq_Impulse
			ShortPeak_L2 = 30,
			ShortOverload_L2 = 31,
			Inst_F_R1 = 32,
			Min_F_R1 = 33,
			Max_F_R1 = 34,
			Inst_S_R1 = 35,
			Min_S_R1 = 36,
			Max_S_R1 = 37,
			Leq_R1 = 38, // Leq_Fast
			Inst_I_R1 = 39,
			Min_I_R1 = 40,
			Max_I_R1 = 41,
			Lim_R1 = 42,
			Peak_R1 = 43,
			Overload_R1 = 44,
			ShortLeq_R1 = 45, // Leq_Impulse
			ShortPeak_R1 = 46,
			ShortOverload_R1 = 47,
			Inst_F_R2 = 48,
			Min_F_R2 = 49,
			Max_F_R2 = 50,
			Inst_S_R2 = 51,
			Min_S_R2 = 52,
			Max_S_R2 = 53,
			Leq_R2 = 54, // Leq_Fast
			Inst_I_R2 = 55,
			Min_I_R2 = 56,
			Max_I_R2 = 57,
			Lim_R2 = 58,
			Peak_R2 = 59,
			Overload_R2 = 60,
			ShortLeq_R2 = 61, // Leq_Impulse
			ShortPeak_R2 = 62,
			ShortOverload_R2 = 63,
			InstCPB_F_L = 64,
			MinCPB_F_L = 65,
			MaxCPB_F_L = 66,
			InstCPB_S_L = 67,
			MinCPB_S_L = 68,
			MaxCPB_S_L = 69,
			LeqCPB_L = 70,
			InstCPB_F_R = 71,
			MinCPB_F_R = 72,
			MaxCPB_F_R = 73,
			InstCPB_S_R = 74,
			MinCPB_S_R = 75,
			MaxCPB_S_R = 76,
			LeqCPB_R = 77
		}

		private enum ReadState : int
		{
			ReadFromDSP = 0,
			BufferDSPData = 1
		}

		private BoolHandler onNoiseGeneratorR;
		private BoolHandler onTimer1OverloadR;
		private BoolHandler onTimer2OverloadR;
		private BoolHandler onTimer3OverloadR;
		private DataFreqTimeHandler onLInstDataR;
		private DataFreqHandler onLpkDataR;
		private DataFreqHandler onLeq100msDataR;
		private DataFreqTimeHandler onLInstCPBDataR;
		private DataFreqHandler onLeqCPBDataR;
		private DataFreqTimeHandler onLMinDataR;
		private DataFreqHandler onLeqDataR;

		private BoolHandler onNoiseGeneratorL;
		private BoolHandler onTimer1OverloadL;
		private BoolHandler onTimer2OverloadL;
		private BoolHandler onTimer3OverloadL;
		private DataFreqTimeHandler onLInstDataL;
		private DataFreqHandler onLpkDataL;
		private DataFreqHandler onLeq100msDataL;
		private DataFreqTimeHandler onLInstCPBDataL;
		private DataFreqHandler onLeqCPBDataL;
		private DataFreqTimeHandler onLMinDataL;
		private DataFreqHandler onLeqDataL;

		private DataReset onDataReset;
		
		// Declaration
		private bool timer0      = false;
		private bool timer1      = false;
		private bool timer2      = false;
		private bool timer3      = false;
		private byte dspMode     = (byte) 0;
		private bool timerHeader = false;
		private readonly short[] dataBuffer = new Int16[1000];

		private SplitterRT.ReadState readState = SplitterRT.ReadState.ReadFromDSP;

		private ushort headerTimerMask   = (ushort) 0;
		private int  dataBufferLength    = 0;
		private ushort footerTimerMask    = (ushort) 0;

		private bool shortOverload1sR    = false;
		private bool shortOverload100msR = false;
		private bool shortOverload1sL    = false;
		private bool shortOverload100msL = false;
		private int  shortOverloadMinValueR = -3681;
		private int  shortOverloadMinValueL = -3681;

		// Timers
		private ushort timer0Bit = (ushort) 4096;	// Timer0 significance bit shift value used for mask comparison
		private ushort timer1Bit = (ushort) 8192;	// Same as above
		private ushort timer2Bit = (ushort) 16384;	// Same as above
		private ushort timer3Bit = (ushort) 32768;	// Same as above
		private ushort timerBits = (ushort) 61440;	// Significance bits mask used for Header Timers information
		private ushort stopBit   = (ushort) 0;
		private bool bufferTimerHeader = false;
		private bool firstTimeDspTime = true; // SIN-680, FUN-595

		public SplitterRT()
		{
			timer0               = false;
			timer1               = false;
			timer2               = false;
			timer3               = false;
			BusyBufferLimit = 5.95f;
			BusyBufferLimitWarning = 11.91f;
		}

		private int headerGenerator = 8;	// Default value in loaded frontend parameters (ulong) = 8

		internal void UpdateDspConst()
		{
			// l_HeFoGOL1 & l_HeFoNoiseindicator = (l_HeFoGOL1NZ << 8)
			setupInterface.GetDspCon("ConHeFoGOL1NZ", out headerGenerator);
			headerGenerator >>= 8;	// HeFoGOL1 (ReleaseBF9) (HeFoNoiseindicator (Release400)) = headerGenerator >> 8
		}

		public override void  Dispose()
		{
			// SIN-694
			// Take this instance off the finalization queue to prevent finalization code from executing due to garbage collection.
			// The finalization is suspended just once!
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// New measurement data handler
		/// </summary>
		/// <param name="length"></param>
		/// <param name="failed"></param>
		protected override void  NewMeasurementData(ref Int32 length, ref bool failed)
		{
			int i = 0;
			Int16 dB100Value = 0;
			Int16 id = 0;
			MeasIds msgid;

			{
				while (i < length)
				{
					dB100Value = buffer[i++];
					id         = buffer[i++];
					msgid      = (SplitterRT.MeasIds) dB100Value & (SplitterRT.MeasIds) 127;

					switch(readState)
					{
						case SplitterRT.ReadState.BufferDSPData:
							if (this.bufferTimerHeader) // Add Footer for buffering, after that flag goes to false
							{
								bufferTimerHeader = false;
								dataBuffer[dataBufferLength++] = dB100Value;
								dataBuffer[dataBufferLength++] = id;
							}
							else if ((int) msgid >= (int) SplitterRT.MeasIds.InstCPB_F_L &&
								(int) msgid <= (int) SplitterRT.MeasIds.LeqCPB_R)
							{
								UpdateMeasurementValues(id, dB100Value);
							}
							else if (msgid == SplitterRT.MeasIds.Header)
							{
								bufferTimerHeader = true; // Next Footer is a timerFooter
								dataBuffer[dataBufferLength++] = dB100Value;
								dataBuffer[dataBufferLength++] = id;
							}
							else if (msgid == SplitterRT.MeasIds.Footer)
							{
								// Timers of this footer that the open frame still had; the combined footer closes them.
								ushort closedBits = (ushort) (id & headerTimerMask);
								headerTimerMask &= (ushort) ~((ushort) id & timerBits);

								if (headerTimerMask == 0)
								{
									// Restore correct header bits if lost
									short footerValue = (short)((footerTimerMask & timerBits) | (id & 4095));
									UpdateMeasurementValues(footerValue, dB100Value);
									readState = SplitterRT.ReadState.ReadFromDSP;
									int j = 0;
									for (; j < dataBufferLength && readState == SplitterRT.ReadState.ReadFromDSP; )
									{
										dB100Value = dataBuffer[j++];
										id         = dataBuffer[j++];
										UpdateMeasurementValues(id, dB100Value);
									}
									// A footer in the replayed data may have started buffering again; the rest stays held back in order.
									if (readState == SplitterRT.ReadState.BufferDSPData)
									{
										Array.Copy(dataBuffer, j, dataBuffer, 0, dataBufferLength - j);
										dataBufferLength -= j;
									}
									else
										dataBufferLength = 0;
								}
								else if (closedBits == 0 || ((ushort) id & timerBits) != closedBits) // Some of the stopped timers is still running. Wait for data of that timer.
								{
									dataBuffer[dataBufferLength++] = dB100Value;
									dataBuffer[dataBufferLength++] = (short) (id & ~closedBits);
								}
							}
							else
							{
								dataBuffer[dataBufferLength++] = dB100Value;
								dataBuffer[dataBufferLength++] = id;
							}
							break;

						case SplitterRT.ReadState.ReadFromDSP:
							UpdateMeasurementValues(id, dB100Value);
							break;
					}

					if (BufferOverrun && BufferOverrunDataFinished)
					{
						((FrontendRT) Frontend).StopMeasurement();

						/* These messages should arrive to current call when timers are stopped normally */
						bool headerFound = false;
						bool stopBitFound = false;
						while ((!stopBitFound)) // until all Stop bits found
						{
							setupInterface.WaitForNewData(out length, out failed);
							try 
							{
								length = dataBufferSize;
								setupInterface.ReadDspResult(this.buffer, ref length);
							}
							catch
							{
								BufferOverrun = true;
								DebugPrint.Trace("FrontEnd BufferOverrun");
							}

							for(i = 0; i < length; i+=2)				// Foreach results item
							{
								dB100Value = this.buffer[i];
								id         = this.buffer[i+1];
								msgid      = (SplitterRT.MeasIds) dB100Value & (SplitterRT.MeasIds) 127;
					
								if (!headerFound)
								{
									if (msgid == SplitterRT.MeasIds.Footer)
									{
										if (((ushort) id & timerBits) == stopBit)
										{
											stopBitFound = true;
											break;
										}
									}
									else if (msgid == SplitterRT.MeasIds.Header)
									{
										headerFound = true;
									}
								}
								else
								{
									headerFound = false;
								}
							}
						}
						/* End  of messages */

						for (int j=0; j < this.onBufferOverrunEventHandlers.Length; j++)
							((BufferOverrunHandler) this.onBufferOverrunEventHandlers[j])();

						setupInterface.FlushSoundBuffer();
						((FrontendRT) Frontend).PauseMeasurement();
						BufferOverrun = false;
						BufferOverrunDataFinished = false;
						length = 0;

						dspTime = 0;		
						this.firstTimeDspTime = true;

						readState = SplitterRT.ReadState.ReadFromDSP;
						this.dataBufferLength = 0;

						headerTimerMask   = (ushort) 0;	
						footerTimerMask   = (ushort) 0;	
						timer0            = false;
						timer1            = false;
						timer2            = false;
						timer3            = false;
						// SIN-828, for buffer overrun when logging has been stopped
						this.bufferTimerHeader = false;
					}	
				}
			}
		}

		private void UpdateMeasurementValues(Int16 dB100Value, Int16 id)
		{
			bool  overloadFlagL = false;
			bool  overloadFlagR = false;
			MeasIds msgid;

			try
			{
				if (timerHeader) 
				{
					timerHeader = false;
					if (timer3 && this.onTimer3HeaderEventHandlers != null)
					{
						for (int j = 0; j < this.onTimer3HeaderEventHandlers.Length; j++)
							((HeaderHandler) this.onTimer3HeaderEventHandlers[j])(dspMode);
					}
					if (timer0 && this.onTimer0HeaderEventHandlers != null)
					{
						for (int j = 0; j < this.onTimer0HeaderEventHandlers.Length; j++)
							((HeaderHandler) this.onTimer0HeaderEventHandlers[j])(dspMode);
					}
					if (timer2 && this.onTimer2HeaderEventHandlers != null)
					{
						for (int j = 0; j < this.onTimer2HeaderEventHandlers.Length; j++)
							((HeaderHandler) this.onTimer2HeaderEventHandlers[j])(dspMode);
					}
					if (timer1)
					{	// SIN-680, FUN-595
						if (this.firstTimeDspTime)
						{
							this.firstTimeDspTime = false;
							dspTime = dspTimeInterval;
						}
						else
						{
						dspTime += dspTimeInterval;
						}
						if (this.onTimer1HeaderEventHandlers != null)
						{
							for (int j = 0; j < this.onTimer1HeaderEventHandlers.Length; j++)
								((HeaderHandler) this.onTimer1HeaderEventHandlers[j])(dspMode);
						}
					}// SIN-680, FUN-595
				}
				else
				{
					msgid = (SplitterRT.MeasIds) id & (SplitterRT.MeasIds) 127;
					dspMode = (byte) ((ushort) dB100Value & 3);

					switch(msgid)
					{
						case SplitterRT.MeasIds.Max_F_L1:
						case SplitterRT.MeasIds.Max_S_L1:
						case SplitterRT.MeasIds.Max_I_L1:
						case SplitterRT.MeasIds.Lim_L1:
						case SplitterRT.MeasIds.ShortPeak_L1:
						case SplitterRT.MeasIds.ShortOverload_L1:
						case SplitterRT.MeasIds.Max_F_L2:
						case SplitterRT.MeasIds.Max_S_L2:
						case SplitterRT.MeasIds.Max_I_L2:
						case SplitterRT.MeasIds.Lim_L2:
						case SplitterRT.MeasIds.Peak_L2:
						case SplitterRT.MeasIds.Overload_L2:
						case SplitterRT.MeasIds.ShortPeak_L2:
						case SplitterRT.MeasIds.ShortOverload_L2:
						case SplitterRT.MeasIds.Max_F_R1:
						case SplitterRT.MeasIds.Max_S_R1:
						case SplitterRT.MeasIds.Max_I_R1:
						case SplitterRT.MeasIds.Lim_R1:
						case SplitterRT.MeasIds.ShortPeak_R1:
						case SplitterRT.MeasIds.ShortOverload_R1:
						case SplitterRT.MeasIds.Max_F_R2:
						case SplitterRT.MeasIds.Max_S_R2:
						case SplitterRT.MeasIds.Max_I_R2:
						case SplitterRT.MeasIds.Lim_R2:
						case SplitterRT.MeasIds.Peak_R2:
						case SplitterRT.MeasIds.Overload_R2:
						case SplitterRT.MeasIds.ShortPeak_R2:
						case SplitterRT.MeasIds.ShortOverload_R2:
						case SplitterRT.MeasIds.MinCPB_F_L:
						case SplitterRT.MeasIds.MaxCPB_F_L:
						case SplitterRT.MeasIds.MinCPB_S_L:
						case SplitterRT.MeasIds.MaxCPB_S_L:
						case SplitterRT.MeasIds.MinCPB_F_R:
						case SplitterRT.MeasIds.MaxCPB_F_R:
						case SplitterRT.MeasIds.MinCPB_S_R:
						case SplitterRT.MeasIds.MaxCPB_S_R:	
						case SplitterRT.MeasIds.ULan: // SIN-620
						case SplitterRT.MeasIds.I2C:
							break;	// Timer interrupt events not relayed

						case SplitterRT.MeasIds.Header:						// 124
							timerHeader  = true;							
							timer0       = false;
							timer1       = false;
							timer2       = false;
							headerTimerMask |= (ushort) ((ushort) dB100Value & timerBits);
							timer3       = false;
							if (((ushort) dB100Value & timer0Bit) == timer0Bit) timer0 = true; 
							if (((ushort) dB100Value & timer1Bit) == timer1Bit) timer1 = true; 
							if (((ushort) dB100Value & timer2Bit) == timer2Bit) timer2 = true; 
							if (((ushort) dB100Value & timer3Bit) == timer3Bit) timer3 = true; 
							break;

						case SplitterRT.MeasIds.Footer:	// 125
							ushort runningTimers = (ushort) (headerTimerMask & ~((ushort) dB100Value & timerBits));
							if (runningTimers != (ushort) 0) // When some of the timers on dB100Value is stopped but headerTimerMask says is running then wait for two footer messages
							{
								footerTimerMask = headerTimerMask;
								headerTimerMask &= (ushort) ~((ushort) dB100Value & timerBits);
								readState = SplitterRT.ReadState.BufferDSPData;
							}
							else
							{
								headerTimerMask = 0;
						
								if (((ushort) dB100Value & timer0Bit) == timer0Bit)					// Timer0 footer received
								{
									for (int j = 0; j < this.onTimer0FooterEventHandlers.Length; j++)
										((FooterHandler) this.onTimer0FooterEventHandlers[j])(dspMode);
								}

								if (((ushort) dB100Value & timer2Bit) == timer2Bit)					// Timer2 footer received
								{
									for (int j = 0; j < this.onTimer2FooterEventHandlers.Length; j++)
										((FooterHandler) this.onTimer2FooterEventHandlers[j])(dspMode);
								}

#if !DISABLE_SESSION_END
								if (((ushort) dB100Value & timer3Bit) == timer3Bit)					// Timer3 footer received
								{
									if (((ushort) dB100Value & headerGenerator) == headerGenerator) 
									{
										onNoiseGeneratorL.Invoke(true);
										onNoiseGeneratorR.Invoke(true);
									}
									else
									{
										onNoiseGeneratorL.Invoke(false);
										onNoiseGeneratorR.Invoke(false);
									}

									for (int j = 0; j < this.onTimer3FooterEventHandlers.Length; j++)
										((FooterHandler) this.onTimer3FooterEventHandlers[j])(dspMode);
									
									if (BufferOverrun)
										BufferOverrunDataFinished = true;
								}
#endif

								if (((ushort) dB100Value & timer1Bit) == timer1Bit) // Timer1 footer received
								{
									for (int j = 0; j < this.onTimer1FooterEventHandlers.Length; j++)
										((FooterHandler) this.onTimer1FooterEventHandlers[j])(dspMode);
								}

								if (((ushort) dB100Value & timerBits) == stopBit) 
								{
									setupInterface.FlushSoundBuffer();

									for (int j = 0; j < this.onStopFooterEventHandlers.Length; j++)
										((FooterHandler) this.onStopFooterEventHandlers[j])(dspMode);

									onDataReset();

									dspTime = 0;
									this.firstTimeDspTime = true;
									readState = SplitterRT.ReadState.ReadFromDSP;
									this.dataBufferLength = 0;

									headerTimerMask   = (ushort) 0;	
									footerTimerMask   = (ushort) 0;	
									this.bufferTimerHeader = false;
								}
							}
							break;


						case SplitterRT.MeasIds.Inst_F_L1:	
							onLInstDataL(this.FreqWeightL1, TimeWeight.Fast, dB100Value); 
							break;

						case SplitterRT.MeasIds.Inst_S_L1:	
							onLInstDataL(this.FreqWeightL1, TimeWeight.Slow, dB100Value); 
							break;

						case SplitterRT.MeasIds.Inst_I_L1:	
							onLInstDataL(this.FreqWeightL1, TimeWeight.Impulse, dB100Value); 
							break;

						case SplitterRT.MeasIds.Peak_L1:	
							onLpkDataL(this.PeakFreqWeightL, dB100Value); 
							break;

						case SplitterRT.MeasIds.ShortLeq_L1:
							onLeq100msDataL(this.FreqWeightL1, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_F_L1:	
							onLMinDataL(this.FreqWeightL1, TimeWeight.Fast, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_S_L1:	
							onLMinDataL(this.FreqWeightL1, TimeWeight.Slow, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_I_L1:	
							onLMinDataL(this.FreqWeightL1, TimeWeight.Impulse, dB100Value);
							break;

						case SplitterRT.MeasIds.Leq_L1:		
							onLeqDataL(this.FreqWeightL1, dB100Value);
							break;

						case SplitterRT.MeasIds.Inst_F_L2:	
							onLInstDataL(this.FreqWeightL2, TimeWeight.Fast, dB100Value);
							break;

						case SplitterRT.MeasIds.Inst_S_L2:	
							onLInstDataL(this.FreqWeightL2, TimeWeight.Slow, dB100Value);
							break;

						case SplitterRT.MeasIds.Inst_I_L2:	
							onLInstDataL(this.FreqWeightL2, TimeWeight.Impulse, dB100Value);
							break;

						case SplitterRT.MeasIds.ShortLeq_L2:
							onLeq100msDataL(this.FreqWeightL2, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_F_L2:	
							onLMinDataL(this.FreqWeightL2, TimeWeight.Fast, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_S_L2:	
							onLMinDataL(this.FreqWeightL2, TimeWeight.Slow, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_I_L2:	
							onLMinDataL(this.FreqWeightL2, TimeWeight.Impulse, dB100Value);
							break;

						case SplitterRT.MeasIds.Leq_L2:		
							onLeqDataL(this.FreqWeightL2, dB100Value);
							break;

						case SplitterRT.MeasIds.InstCPB_F_L:	
							onLInstCPBDataL(this.CPBFreqWeightL, TimeWeight.Fast, dB100Value); 
							break;
			
						case SplitterRT.MeasIds.InstCPB_S_L:	
							onLInstCPBDataL(this.CPBFreqWeightL, TimeWeight.Slow, dB100Value); 
							break;
			
						case SplitterRT.MeasIds.LeqCPB_L:
							onLeqCPBDataL(this.CPBFreqWeightL, dB100Value);
							break;

						case SplitterRT.MeasIds.Overload_L1:	
							if (dB100Value > this.shortOverloadMinValueL)
								overloadFlagL = true;

							if (timer3) 
							{
								/* SIN-1271 PR-19, FUN-623, FUN-624  */
								if (Frontend.Stacked == true) onTimer3OverloadR(overloadFlagL);
								else                                 onTimer3OverloadL(overloadFlagL);

								if (overloadFlagL)
								{
									shortOverload100msL |= overloadFlagL;
									shortOverload1sL    |= overloadFlagL;
								}
							}
							if (timer2) 
							{
								/* SIN-1271 PR-19, FUN-623, FUN-624  */
								if (Frontend.Stacked == true) onTimer2OverloadR(shortOverload100msL);
								else                                 onTimer2OverloadL(shortOverload100msL);

								shortOverload100msL = false;
							}
							if (timer1)	
							{
								/* SIN-1271 PR-19, FUN-623, FUN-624  */
								if (Frontend.Stacked == true) onTimer1OverloadR(shortOverload1sL);
								else                                 onTimer1OverloadL(shortOverload1sL);

								shortOverload1sL = false;
							}
							break;
		
						//right channel data from here

						case SplitterRT.MeasIds.Inst_F_R1:	
							onLInstDataR(this.FreqWeightR1, TimeWeight.Fast, dB100Value); 
							break;

						case SplitterRT.MeasIds.Inst_S_R1:	
							onLInstDataR(this.FreqWeightR1, TimeWeight.Slow, dB100Value); 
							break;

						case SplitterRT.MeasIds.Inst_I_R1:	
							onLInstDataR(this.FreqWeightR1, TimeWeight.Impulse, dB100Value); 
							break;

						case SplitterRT.MeasIds.Peak_R1:	
							onLpkDataR(this.PeakFreqWeightR, dB100Value); 
							break;

						case SplitterRT.MeasIds.ShortLeq_R1:
							onLeq100msDataR(this.FreqWeightR1, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_F_R1:	
							onLMinDataR(this.FreqWeightR1, TimeWeight.Fast, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_S_R1:	
							onLMinDataR(this.FreqWeightR1, TimeWeight.Slow, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_I_R1:	
							onLMinDataR(this.FreqWeightR1, TimeWeight.Impulse, dB100Value);
							break;

						case SplitterRT.MeasIds.Leq_R1:		
							onLeqDataR(this.FreqWeightR1, dB100Value);
							break;

						case SplitterRT.MeasIds.Inst_F_R2:	
							onLInstDataR(this.FreqWeightR2, TimeWeight.Fast, dB100Value);
							break;

						case SplitterRT.MeasIds.Inst_S_R2:	
							onLInstDataR(this.FreqWeightR2, TimeWeight.Slow, dB100Value);
							break;

						case SplitterRT.MeasIds.Inst_I_R2:	
							onLInstDataR(this.FreqWeightR2, TimeWeight.Impulse, dB100Value);
							break;

						case SplitterRT.MeasIds.ShortLeq_R2:
							onLeq100msDataR(this.FreqWeightR2, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_F_R2:	
							onLMinDataR(this.FreqWeightR2, TimeWeight.Fast, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_S_R2:	
							onLMinDataR(this.FreqWeightR2, TimeWeight.Slow, dB100Value);
							break;

						case SplitterRT.MeasIds.Min_I_R2:	
							onLMinDataR(this.FreqWeightR2, TimeWeight.Impulse, dB100Value);
							break;

						case SplitterRT.MeasIds.Leq_R2:		
							onLeqDataR(this.FreqWeightR2, dB100Value);
							break;

						case SplitterRT.MeasIds.InstCPB_F_R:	
							onLInstCPBDataR(this.CPBFreqWeightR, TimeWeight.Fast, dB100Value); 
							break;
			
						case SplitterRT.MeasIds.InstCPB_S_R:	
							onLInstCPBDataR(this.CPBFreqWeightR, TimeWeight.Slow, dB100Value); 
							break;
			
						case SplitterRT.MeasIds.LeqCPB_R:
							onLeqCPBDataR(this.CPBFreqWeightR, dB100Value);
							break;

						case SplitterRT.MeasIds.Overload_R1:	
							if (dB100Value > this.shortOverloadMinValueR)
								overloadFlagR = true;

							if (timer3) 
							{
								/* SIN-1271 PR-19, FUN-623, FUN-624  */
								if (Frontend.Stacked == false) onTimer3OverloadR(overloadFlagR);

								if (overloadFlagR) 
								{
									shortOverload100msR |= overloadFlagR;
									shortOverload1sR    |= overloadFlagR;
								}
							}
							if (timer2) 
							{
								/* SIN-1271 PR-19, FUN-623, FUN-624  */
								if (Frontend.Stacked == false) onTimer2OverloadR(shortOverload100msR);

								shortOverload100msR = false;
							}
							if (timer1)	
							{
								/* SIN-1271 PR-19, FUN-623, FUN-624  */
								if (Frontend.Stacked == false) onTimer1OverloadR(shortOverload1sR);

								shortOverload1sR = false;
							}
							break;
					}
				}
			}
			catch(Exception error)
			{
				DebugPrint.Trace("ERROR: exception in UpdateMeasurementValues() call, Message = \"" + error.Message + 
					"\"" + "id = " + id.ToString() + ", dB100Value = " + dB100Value.ToString() + "Rethrowing...");
				throw error;
			}
		}

		public event BoolHandler	OnNoiseGeneratorR		{ add{onNoiseGeneratorR += value;}		remove{onNoiseGeneratorR -= value;} }
		public event BoolHandler	OnTimer1OverloadR		{ add{onTimer1OverloadR += value;}		remove{onTimer1OverloadR -= value;} }
		public event BoolHandler	OnTimer2OverloadR		{ add{onTimer2OverloadR	+= value;}		remove{onTimer2OverloadR -= value;} }
		public event BoolHandler	OnTimer3OverloadR		{ add{onTimer3OverloadR += value;}		remove{onTimer3OverloadR -= value;} }
		public event DataFreqTimeHandler	OnLInstDataR	{ add{onLInstDataR += value;}			remove{onLInstDataR -= value;} }
		public event DataFreqHandler		OnLpkDataR		{ add{onLpkDataR += value;}				remove{onLpkDataR -= value;} }
		public event DataFreqHandler		OnLeq100msDataR { add{onLeq100msDataR += value;}			remove{onLeq100msDataR -= value;} }
		public event DataFreqTimeHandler	OnLInstCPBDataR	{ add{onLInstCPBDataR += value;}		remove{onLInstCPBDataR -= value;} }
		public event DataFreqHandler		OnLeqCPBDataR	{ add{onLeqCPBDataR += value;}			remove{onLeqCPBDataR -= value;} }
		public event DataFreqTimeHandler	OnLMinDataR		{ add{onLMinDataR += value;}			remove{onLMinDataR -= value;} }
		public event DataFreqHandler		OnLeqDataR		{ add{onLeqDataR += value;}				remove{onLeqDataR -= value;} }

		public event BoolHandler	OnNoiseGeneratorL		{ add{onNoiseGeneratorL += value;}		remove{onNoiseGeneratorL -= value;} }
		public event BoolHandler	OnTimer1OverloadL		{ add{onTimer1OverloadL += value;}		remove{onTimer1OverloadL -= value;} }
		public event BoolHandler	OnTimer2OverloadL		{ add{onTimer2OverloadL	+= value;}		remove{onTimer2OverloadL -= value;} }
		public event BoolHandler	OnTimer3OverloadL		{ add{onTimer3OverloadL += value;}		remove{onTimer3OverloadL -= value;} }
		public event DataFreqTimeHandler	OnLInstDataL	{ add{onLInstDataL += value;}			remove{onLInstDataL -= value;} }
		public event DataFreqHandler		OnLpkDataL		{ add{onLpkDataL += value;}				remove{onLpkDataL -= value;} }
		public event DataFreqHandler		OnLeq100msDataL { add{onLeq100msDataL += value;}			remove{onLeq100msDataL -= value;} }
		public event DataFreqTimeHandler	OnLInstCPBDataL	{ add{onLInstCPBDataL += value;}		remove{onLInstCPBDataL -= value;} }
		public event DataFreqHandler		OnLeqCPBDataL	{ add{onLeqCPBDataL += value;}			remove{onLeqCPBDataL -= value;} }
		public event DataFreqTimeHandler	OnLMinDataL		{ add{onLMinDataL += value;}			remove{onLMinDataL -= value;} }
		public event DataFreqHandler		OnLeqDataL		{ add{onLeqDataL += value;}				remove{onLeqDataL -= value;} }

		public event DataReset		OnDataReset				{ add{onDataReset += value;}			remove{onDataReset -= value;} }

		~SplitterRT()
		{
			Dispose(false);
		}

		/// <summary>
		/// This code added to correctly implement the disposable pattern.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		///// SIN-694
	}
}
