/*
 * Turns the DSP result stream, read as pairs of 16-bit words, into header, footer and measurement
 * events for a left and a right channel. NewMeasurementData walks each pair and passes it to
 * UpdateMeasurementValues, which fires per-timer header and footer handlers and routes the other
 * ids to typed events. When a footer closes only some of the timers that headers opened, later
 * pairs are held in dataBuffer until the rest close; then one combined footer is sent and the held
 * pairs are replayed in order. Timer flags, the timer masks, the overload latches and dspTime are
 * shared by both methods, so pairs must arrive in stream order. After a buffer overrun whose
 * timer-3 footer has been seen, the stream is drained up to a stop footer, the overrun handlers
 * run, and all framing state is reset.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for SplitterSI.
	/// </summary>
	internal class SplitterSI : SplitterBase
	{
		/// <summary>
		/// Ids come from the low seven bits of the first word of a pair. There are four blocks of
		/// 16 for L1, L2, R1 and R2, then two blocks of 7 for left and right CPB. The markers sit
		/// at the top of the 7-bit range.
		/// </summary>
		internal enum MeasIds
		{
			Inst_F_L1,Min_F_L1,Max_F_L1,Inst_S_L1,Min_S_L1,Max_S_L1,Leq_L1,
			Inst_I_L1,Min_I_L1,Max_I_L1,Lim_L1,Peak_L1,Overload_L1,ShortLeq_L1,
			ShortPeak_L1,ShortOverload_L1, // 15

			Inst_F_L2,Min_F_L2,Max_F_L2,Inst_S_L2,Min_S_L2,Max_S_L2,Leq_L2,
			Inst_I_L2,Min_I_L2,Max_I_L2,Lim_L2,Peak_L2,Overload_L2,ShortLeq_L2,
			ShortPeak_L2,ShortOverload_L2, // 31

			Inst_F_R1,Min_F_R1,Max_F_R1,Inst_S_R1,Min_S_R1,Max_S_R1,Leq_R1,
			Inst_I_R1,Min_I_R1,Max_I_R1,Lim_R1,Peak_R1,Overload_R1,ShortLeq_R1,
			ShortPeak_R1,ShortOverload_R1, // 47

			Inst_F_R2,Min_F_R2,Max_F_R2,Inst_S_R2,Min_S_R2,Max_S_R2,Leq_R2,
			Inst_I_R2,Min_I_R2,Max_I_R2,Lim_R2,Peak_R2,Overload_R2,ShortLeq_R2,
			ShortPeak_R2,ShortOverload_R2, // 63

			InstCPB_F_L,MinCPB_F_L,MaxCPB_F_L,
			InstCPB_S_L,MinCPB_S_L,MaxCPB_S_L,
			LeqCPB_L, 	 // 70

			InstCPB_F_R,MinCPB_F_R,MaxCPB_F_R,
			InstCPB_S_R,MinCPB_S_R,MaxCPB_S_R,
			LeqCPB_R, // 77

			/// <summary>
			/// A Header pair is always followed by one header data pair, which is never read as an
			/// id of its own.
			/// </summary>
			Header=124, Footer=125, ULan=126, I2C=127
		}


		/// <summary>
		/// ReadFromDSP handles each pair at once; BufferDSPData holds pairs back while a frame
		/// still has open timers.
		/// </summary>
		private enum ReadState
		{
			ReadFromDSP 		= 0,
			BufferDSPData		= 1
		}

		// Event handlers
		//LEFT
		private BoolHandler onSyncInfoL;
		private BoolHandler onTimer0OverloadL;
		private BoolHandler onTimer3OverloadL;
		private DataFreqTimeHandler onLInstDataL;
		private DataHandler onOverloadDataL;
		private DataFreqHandler onLeq100msDataL;
		/// <summary>
		/// Left CPB ids feed these pressure events and carry no sign.
		/// </summary>
		private DataFreqTimeHandler onPressureInst;
		private DataFreqHandler onPressureLeq;
		private DataFreqHandler onLpkDataL;
		//RIGHT
		private BoolHandler onSyncInfoR;
		private BoolHandler onTimer0OverloadR;
		private BoolHandler onTimer3OverloadR;
		private DataFreqTimeHandler onLInstDataR;
		private DataHandler onOverloadDataR;
		private DataFreqHandler onLeq100msDataR;
		/// <summary>
		/// Right CPB ids feed the intensity events, and each value is followed by a sign event
		/// taken from bit 7 of the id word.
		/// </summary>
		private DataFreqTimeHandler onIntensityInst;
		private DataFreqHandler onIntensityLeq;
		private DataFreqTimeBoolHandler onIntensityInstSign;
		private DataFreqBoolHandler onIntensityLeqSign;
		private DataFreqHandler onLpkDataR;

		// Events
		//LEFT
		public event BoolHandler OnSyncInfoL{
			// Synchronized accessors lock this instance, so two subscribers changing an event at
			// the same time cannot lose a delegate from the combine.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onSyncInfoL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onSyncInfoL -= value;}
		}
		public event BoolHandler OnTimer0OverloadL{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onTimer0OverloadL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onTimer0OverloadL -= value;}
		}
		public event BoolHandler OnTimer3OverloadL{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onTimer3OverloadL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onTimer3OverloadL -= value;}
		}
		public event DataFreqTimeHandler OnLInstDataL{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onLInstDataL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onLInstDataL -= value;}
		}
		public event DataHandler OnOverloadDataL{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onOverloadDataL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onOverloadDataL -= value;}
		}
		public event DataFreqHandler OnLeq100msDataL{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onLeq100msDataL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onLeq100msDataL -= value;}
		}
		public event DataFreqTimeHandler OnPressureInst{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onPressureInst += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onPressureInst -= value;}
		}
		public event DataFreqHandler OnPressureLeq{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onPressureLeq += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onPressureLeq -= value;}
		}
		public event DataFreqHandler OnLpkDataL{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onLpkDataL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onLpkDataL -= value;}
		}
		//RIGHT
		public event BoolHandler OnSyncInfoR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onSyncInfoR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onSyncInfoR -= value;}
		}
		public event BoolHandler OnTimer0OverloadR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onTimer0OverloadR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onTimer0OverloadR -= value;}
		}
		public event BoolHandler OnTimer3OverloadR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onTimer3OverloadR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onTimer3OverloadR -= value;}
		}
		public event DataFreqTimeHandler OnLInstDataR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onLInstDataR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onLInstDataR -= value;}
		}
		public event DataHandler OnOverloadDataR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onOverloadDataR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onOverloadDataR -= value;}
		}
		public event DataFreqHandler OnLeq100msDataR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onLeq100msDataR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onLeq100msDataR -= value;}
		}
		public event DataFreqTimeHandler OnIntensityInst{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onIntensityInst += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onIntensityInst -= value;}
		}
		public event DataFreqHandler OnIntensityLeq{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onIntensityLeq += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onIntensityLeq -= value;}
		}
		public event DataFreqTimeBoolHandler OnIntensityInstSign{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onIntensityInstSign += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onIntensityInstSign -= value;}
		}
		public event DataFreqBoolHandler OnIntensityLeqSign{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onIntensityLeqSign += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onIntensityLeqSign -= value;}
		}
		public event DataFreqHandler OnLpkDataR{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{onLpkDataR += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{onLpkDataR -= value;}
		}
		
		// Fields
		short[] dataBuffer = new short[1000];
		/// <summary>
		/// The timers are the top nibble of a header or footer value word; timerBits masks all four
		/// at once.
		/// </summary>
		ushort timer0Bit = 0x1000;			
		ushort timer1Bit = 0x2000;			
		ushort timer2Bit = 0x4000;			
		ushort timer3Bit = 0x8000;			
		/// <summary>
		/// Set by the last Header and read by the pair after it. timer2 also gates the instant
		/// levels and overload latching, and timer0/timer3 control when overloads are reported.
		/// </summary>
		bool timer0, timer1, timer2, timer3;
		ushort timerBits = 0xF000;	
		/// <summary>
		/// The low two bits of the last value word that was not header data; passed to every header
		/// and footer handler.
		/// </summary>
		byte dspMode;
		/// <summary>
		/// Makes the first timer-3 header set dspTime rather than add to it; reset on stop and
		/// after an overrun.
		/// </summary>
		bool firstTimeDspTime = true;
		/// <summary>
		/// Marks that the next pair is header data and fires header handlers instead of being
		/// routed.
		/// </summary>
		bool timerHeader = false;
		ReadState readState = ReadState.ReadFromDSP;
		/// <summary>
		/// Timers opened by headers and not yet closed by a footer.
		/// </summary>
		ushort headerTimerMask;
		/// <summary>
		/// Counts shorts, not pairs, so it is always even. At 1000 shorts at most 500 pairs can be
		/// held; storing more throws IndexOutOfRangeException.
		/// </summary>
		int dataBufferLength = 0;
		/// <summary>
		/// Snapshot of the open timers taken when a footer closed only part of them; its top nibble
		/// becomes the timer bits of the combined footer.
		/// </summary>
		ushort footerTimerMask;
		/// <summary>
		/// A short-overload value above this counts as an overload.
		/// </summary>
		const int shortOverloadMinValue = -3681;
		/// <summary>
		/// Latches that collect overloads across timer-2 frames until a timer-0 (200ms) or timer-3
		/// (1s) frame reports and clears them.
		/// </summary>
		bool shortOverload1sL		= false;
		bool shortOverload200msL	= false;
		bool shortOverload1sR		= false;
		bool shortOverload200msR	= false;
		
		/// <summary>
		/// Compared bitwise against a timer-3 footer value to decide the sync state; replaced by
		/// UpdateDspConst.
		/// </summary>
		int gpSync = 4;

		/// <summary>
		/// A footer whose four timer bits are all zero is the stop footer.
		/// </summary>
		ushort stopBit = 0;
		/// <summary>
		/// Makes the pair after a buffered Header be stored raw, so its data word is not taken for
		/// a CPB id or a footer.
		/// </summary>
		bool bufferTimerHeader = false;

		// Methods
		/// <summary>
		/// The constructor of the SplitterSI class.
		/// </summary>
		public SplitterSI() : base()
		{
			// The warning limit is twice the busy limit.
			timer0 = timer1 = timer2 = timer3 = false;
			BusyBufferLimit = 5.36f;
			BusyBufferLimitWarning = 10.72f;
		}
		
		/// <summary>
		/// The dispose method of the SplitterSI class.
		/// </summary>
		public override void Dispose()
		{
			// Suppresses finalization first, since Dispose(true) releases everything and the
			// finalizer must not run it again.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Walks length shorts as pairs. The first word, held in dBxValue, carries the id; the
		/// second, held in id, is the value. They are passed to UpdateMeasurementValues as (value,
		/// id word), and the same order is kept in dataBuffer.
		/// </summary>
		protected override void NewMeasurementData(ref int length, ref bool failed)
		{
			for(int offset=0; offset<length; offset+=2)
			{
				short dBxValue = buffer[offset];
				short id       = buffer[offset+1];
				MeasIds measId = (MeasIds)(dBxValue & 0x7F);

				// the Header and Footer MeasId, contain serveral pices of information
				switch(readState)
				{
					// Buffering starts when a footer in UpdateMeasurementValues leaves timers
					// open, and ends once all of them have closed.
					case ReadState.BufferDSPData:
						if(bufferTimerHeader)
						{
							bufferTimerHeader = false;
							dataBuffer[dataBufferLength++] = dBxValue;
							dataBuffer[dataBufferLength++] = id;
							break;
						}

						// CPB pairs do not depend on frame timers, so they are sent at once rather
						// than held.
						if(measId >= MeasIds.InstCPB_F_L && 
						   measId <= MeasIds.LeqCPB_R) 
						{
							UpdateMeasurementValues(id, dBxValue);
							break;
						}

						// A held header is only stored; it adds to headerTimerMask when it is
						// replayed.
						if(measId == MeasIds.Header)
						{
							bufferTimerHeader = true;
							dataBuffer[dataBufferLength++] = dBxValue;
							dataBuffer[dataBufferLength++] = id;
							break;
						}

						if(measId == MeasIds.Footer)
						{
							// Timers of this footer that the open frame still had.
							ushort closedBits = (ushort)(id & headerTimerMask);
							// Removes this footer's timers from the open set; closedBits was taken
							// first so the kept copy below can drop them.
							headerTimerMask &= (ushort)(~(id & timerBits));
							// Example: headers open 0x5000 and a footer with 0x1000 leaves 0x4000
							// open. A later footer with 0x4000 empties the mask, and the combined
							// footer sent is 0x5000 plus that footer's low twelve bits, so timer-0
							// and timer-2 footer handlers fire together.
							if(headerTimerMask==0)
							{
								short dBxToSend = (short)((footerTimerMask & 0xF000) |
									(id & 0xFFF));
								UpdateMeasurementValues(dBxToSend, dBxValue);

								readState = ReadState.ReadFromDSP;
								int i=0;
								// Replay in stored order. It stops early if a replayed footer
								// switches back to BufferDSPData, so the pairs after it are not
								// handled out of order.
								for(; i<dataBufferLength && readState == ReadState.ReadFromDSP; )
								{
									dBxValue=dataBuffer[i++];
									id=dataBuffer[i++];
									UpdateMeasurementValues(id, dBxValue);
								}
								// A footer in the replayed pairs may have started buffering again.
								// The pairs after it stay held back in order.
								if(readState == ReadState.BufferDSPData)
								{
									// Moves the unreplayed pairs to the front; pairs still to come
									// in this read are added after them.
									Array.Copy(dataBuffer, i, dataBuffer, 0, dataBufferLength - i);
									dataBufferLength -= i;
								}
								else
									dataBufferLength = 0;
								break;
							}

							// A footer that still leaves timers open is kept for replay without the
							// timers that the combined footer closes; one with only those is dropped.
							if(closedBits == 0 || (id & timerBits) != closedBits)
							{
								// Example: with 0xC000 open, a footer with 0x5000 closes 0x4000
								// and is kept as 0x1000 only. A footer with exactly 0x4000 is
								// dropped, because the combined footer will report it.
								dataBuffer[dataBufferLength++] = dBxValue;
								dataBuffer[dataBufferLength++] = (short)(id & ~closedBits);
							}
							break;

						}
						// Any other pair, including a held Footer's neighbours, keeps its place in
						// the queue.
						dataBuffer[dataBufferLength++] = dBxValue;
						dataBuffer[dataBufferLength++] = id;
						
						break;
						
					case ReadState.ReadFromDSP:
						// Direct path: every pair is interpreted as it arrives.
						UpdateMeasurementValues(id, dBxValue);
						break;
				}

				//=========== BufferOverrun handling
				if(BufferOverrun && BufferOverrunDataFinished)
				{
					((FrontendSI)Frontend).StopMeasurement();
					// Reached only after a timer-3 footer was processed while BufferOverrun was
					// set. Measurement is stopped, then reads continue until a stop footer
					// appears.
					bool finishedDSPdata = false;
					bool foundFooterStructure = false;
					while(!foundFooterStructure) 
					{
						// length is first set by the wait and then replaced by the count
						// ReadDspResult returns. A read that throws keeps BufferOverrun set and
						// the loop goes on.
						setupInterface.WaitForNewData(out length, out failed);
						try 
						{
							length = dataBufferSize;
							setupInterface.ReadDspResult(buffer, ref length);
						}
						catch
						{
							BufferOverrun=true;
							DebugPrint.Trace("FrontEnd BufferOverrun");
						}

						// Scans for the stop footer. The pair after each Header is header data and
						// is skipped, so a data word cannot be mistaken for a marker.
						for(int pos=0; pos<length; pos+=2)
						{
							dBxValue = buffer[pos];
							id       = buffer[pos+1];
							measId = (MeasIds)(dBxValue & 0x7F);
							if(!finishedDSPdata)
							{
								if(measId==MeasIds.Footer)
								{
									// Only a footer with no timer bits ends the drain; other
									// footers are passed over.
									if(((ushort)id&timerBits) == stopBit)
									{
										foundFooterStructure = true;
										break;
									}
									continue;
								}
								else if(measId==MeasIds.Header)
								{
									// The next pair is header data; the branch below skips it.
									finishedDSPdata = true;
								}
								continue;
							}
							// Clears the skip so scanning resumes with the pair after the header
							// data.
							finishedDSPdata=false;
						}
					}

					// The overrun handlers run only once the stream has reached the stop footer.
					for(int i=0; i<onBufferOverrunEventHandlers.Length; i++)
					{
						((BufferOverrunHandler)onBufferOverrunEventHandlers[i]).Invoke();
					}					
					// The sound buffer is flushed before the measurement is paused, and all
					// framing state is reset to the same values a stop footer sets.
					setupInterface.FlushSoundBuffer();
					((FrontendSI)Frontend).PauseMeasurement();

					BufferOverrun=false;
					BufferOverrunDataFinished=false;
					// Zeroing the ref length ends the outer loop, and tells the caller that no
					// data is left from this read.
					length=0;
					dspTime=0;
					firstTimeDspTime=true;
					readState = ReadState.ReadFromDSP;	
					dataBufferLength=0;
					headerTimerMask=0;
					footerTimerMask=0;
					timer0=timer1=timer2=timer3=false;
					bufferTimerHeader=false;
				}
			}
		}

		/// <summary>
		/// Reads the DSP constant holding the sync bit, which must be called again if the DSP
		/// constants change.
		/// </summary>
		internal void UpdateDspConst()
		{
			setupInterface.GetDspCon("ConHeFoGPSync", out gpSync);
			// The sync bit is stored shifted by eight, and is brought down to the position used in
			// footer values.
			gpSync >>= 8;
		}

		/// <summary>
		/// The method UpdateMeasurementValues.
		/// Updates the event, using identity and dB-value.
		/// </summary>
		/// <param name="dB100Value"></param>
		/// <param name="id"></param>
		private void UpdateMeasurementValues(short dB100Value, short id) 
		{
			try 
			{
				// This pair is header data: its content is ignored, and only the timers set by the
				// preceding Header decide which header handlers fire.
				if (timerHeader) 
				{
					timerHeader = false;
					if (timer0) 
					{
						for (int i = 0, j = onTimer0HeaderEventHandlers.Length; i < j; i++) 
						{
							((HeaderHandler)onTimer0HeaderEventHandlers[i])(dspMode);
						}
					}
					if (timer1) 
					{
						for (int i = 0, j = onTimer1HeaderEventHandlers.Length; i < j; i++) 
						{
							((HeaderHandler)onTimer1HeaderEventHandlers[i])(dspMode);
						}
					}
					if (timer2) 
					{
						for (int i = 0, j = onTimer2HeaderEventHandlers.Length; i < j; i++) 
						{
							((HeaderHandler)onTimer2HeaderEventHandlers[i])(dspMode);
						}
					}
					if (timer3) 
					{
						// dspTime grows by one dspTimeInterval per timer-3 header, so the n-th
						// such header since a reset gives n times the interval.
						if(firstTimeDspTime)
						{
							firstTimeDspTime=false;
							dspTime = dspTimeInterval;
						}
						else
						{
							dspTime += dspTimeInterval;
						}

						for (int i = 0, j = onTimer3HeaderEventHandlers.Length; i < j; i++) 
						{
							((HeaderHandler)onTimer3HeaderEventHandlers[i])(dspMode);
						}
					}
				} 
				else 
				{
					// Normal pair: the id comes from the low seven bits, the sign from bit 7, and
					// the mode from the value word.
					bool overloadData = false;
					MeasIds measId = (MeasIds)(id & 0x7F);
					bool sign = ((id & 0x80) == 0x80);
					// Taken from the Header or Footer value as well, so handlers get the mode of
					// the marker itself.
					dspMode = (byte)((ushort)dB100Value & 0x3);

					switch (measId) 
					{
						// These ids are accepted and produce no event. Ids with no case, such as
						// the min/max CPB ids, are dropped the same way.
						case MeasIds.Inst_F_L1:
						case MeasIds.Min_F_L1:
						case MeasIds.Max_F_L1:

						case MeasIds.Inst_S_L1:
						case MeasIds.Min_S_L1:
						case MeasIds.Max_S_L1:

						case MeasIds.Leq_L1:
						
						case MeasIds.Inst_I_L1:
						case MeasIds.Min_I_L1:
						case MeasIds.Max_I_L1:

						case MeasIds.Lim_L1:
						case MeasIds.ULan:
						case MeasIds.I2C:
							break;

						// Opens a frame: the timer flags are replaced and the timers are added to
						// headerTimerMask. The next pair is then header data.
						case MeasIds.Header:
							timerHeader=true;
							timer0=timer1=timer2=false;
							headerTimerMask |= (ushort)((ushort)dB100Value & timerBits);
							if (((ushort)dB100Value & timer0Bit) == timer0Bit)
							{
								timer0 = true;
							}
							if (((ushort)dB100Value & timer1Bit) == timer1Bit)
							{
								timer1 = true;
							}
							if (((ushort)dB100Value & timer2Bit) == timer2Bit)
							{
								timer2 = true;
							}
							timer3=false;
							if (((ushort)dB100Value & timer3Bit) == timer3Bit)
							{
								timer3 = true;
							}
							break;

						case MeasIds.Footer:
							// res holds the timers still open after this footer. If any remain,
							// the footer is not sent and buffering starts.
							ushort res = (ushort)(headerTimerMask & (~((ushort)dB100Value & timerBits)));
							if(res!=0)
							{
								footerTimerMask=headerTimerMask;
								headerTimerMask &= (ushort)(~((ushort)dB100Value & timerBits));
								readState = ReadState.BufferDSPData;
								break;
							}
							// All open timers are closed. Footer handlers fire for timers 0, 2 and
							// 3 in that order; timer 1 has none here.
							headerTimerMask=0;
							if (((ushort)dB100Value & timer0Bit) == timer0Bit) 
							{
								for (int i = 0, j = onTimer0FooterEventHandlers.Length; i < j; i++) 
								{
									((FooterHandler)onTimer0FooterEventHandlers[i])(dspMode);
								}
							}
							if (((ushort)dB100Value & timer2Bit) == timer2Bit) 
							{
								for (int i = 0, j = onTimer2FooterEventHandlers.Length; i < j; i++) 
								{
									((FooterHandler)onTimer2FooterEventHandlers[i])(dspMode);
								}
							}
							if (((ushort)dB100Value & timer3Bit) == timer3Bit) 
							{
								// Sync is reported true only if every bit of gpSync is set in the
								// footer value.
								if(((ushort)dB100Value & gpSync) == gpSync)
								{
									onSyncInfoL(true);
									onSyncInfoR(true);
								}
								else
								{
									onSyncInfoL(false);
									onSyncInfoR(false);
								}
								for (int i = 0, j = onTimer3FooterEventHandlers.Length; i < j; i++) 
								{
									((FooterHandler)onTimer3FooterEventHandlers[i])(dspMode);
								}
								// Marks the point at which overrun handling in NewMeasurementData
								// may begin.
								if(BufferOverrun) BufferOverrunDataFinished=true;
							}

							// A stop footer also flushes the sound buffer and resets timing,
							// buffering and the masks. Events wait for a new header to start.
							if (((ushort)dB100Value & timerBits) == stopBit) 
							{
								setupInterface.FlushSoundBuffer();
								for (int i = 0, j = onStopFooterEventHandlers.Length; i < j; i++) 
								{
									((FooterHandler)onStopFooterEventHandlers[i])(dspMode);
								}
								dspTime=0;
								firstTimeDspTime=true;
								readState = ReadState.ReadFromDSP;
								dataBufferLength=0;
								headerTimerMask=0;
								footerTimerMask=0;
								bufferTimerHeader=false;
							}
							break;

						case MeasIds.Peak_R1:
							onLpkDataR(PeakFreqWeightR,dB100Value);
							break;
						
						case MeasIds.ShortLeq_R1:
							onLeq100msDataR(FreqWeightR1, dB100Value);
							break;
						
						// R2 instant levels are sent only in frames whose header set timer 2.
						case MeasIds.Inst_F_R2:
							if (timer2) 
							{
								onLInstDataR(FreqWeightR2, TimeWeight.Fast, dB100Value);
							}
							break;
						
						case MeasIds.Inst_S_R2:
							if (timer2) 
							{
								onLInstDataR(FreqWeightR2, TimeWeight.Slow, dB100Value);
							}
							break;
						
						case MeasIds.Inst_I_R2:
							if (timer2) 
							{
								onLInstDataR(FreqWeightR2, TimeWeight.Impulse, dB100Value);
							}
							break;
						
						case MeasIds.ShortLeq_R2:
							onLeq100msDataR(FreqWeightR2, dB100Value);
							break;
						
						// Each intensity value is followed by its sign, taken from bit 7 of the id
						// word.
						case MeasIds.InstCPB_F_R:
							onIntensityInst(CPBFreqWeightR, TimeWeight.Fast, dB100Value);
							onIntensityInstSign(CPBFreqWeightR, TimeWeight.Fast, sign);
							break;
						
						case MeasIds.LeqCPB_R:
							onIntensityLeq(CPBFreqWeightR, dB100Value);
							onIntensityLeqSign(CPBFreqWeightR, sign);
							break;

						case MeasIds.ShortOverload_R1:
							// The value is latched only in timer-2 frames; it is reported only
							// when timer 0 or timer 3 is set.
							if (dB100Value > shortOverloadMinValue) 
							{
								overloadData = true;
							}
							if (timer2) {
								if (overloadData) 
								{
									shortOverload200msR |= overloadData;
									shortOverload1sR |= overloadData;
								}
							}
							// Reports the 200ms latch and clears it, even in stacked mode, where
							// it is cleared without being reported.
							if (timer0) 
							{
								if (!Frontend.Settings.Stacked && onTimer0OverloadR != null) 
								{
									onTimer0OverloadR(shortOverload200msR);
								}
								shortOverload200msR = false;
							}
							// Same for the 1s latch on timer-3 frames.
							if (timer3) 
							{
								if (!Frontend.Settings.Stacked) 
								{
									onTimer3OverloadR(shortOverload1sR);
								}
								shortOverload1sR = false;
							}
							break;
						
						// In stacked mode right overloads are not reported; the left channel
						// reports through the R events.
						case MeasIds.Overload_R1:
							if (!Frontend.Settings.Stacked) 
							{
								onOverloadDataR(dB100Value);
							}
							break;

						case MeasIds.Peak_L1:
							onLpkDataL(PeakFreqWeightL, dB100Value);
							break;

						case MeasIds.ShortLeq_L1:
							onLeq100msDataL(FreqWeightL1, dB100Value);
							break;
						
						case MeasIds.Inst_F_L2:
							if (timer2) 
							{
								onLInstDataL(FreqWeightL2, TimeWeight.Fast, dB100Value);
							}
							break;

						case MeasIds.Inst_S_L2:
							if (timer2) 
							{
								onLInstDataL(FreqWeightL2, TimeWeight.Slow, dB100Value);
							}
							break;
						
						case MeasIds.Inst_I_L2:
							if (timer2) 
							{
								onLInstDataL(FreqWeightL2, TimeWeight.Impulse, dB100Value);
							}
							break;

						case MeasIds.ShortLeq_L2:
							onLeq100msDataL(FreqWeightL2, dB100Value);
							break;
						
						case MeasIds.InstCPB_F_L:
							onPressureInst(CPBFreqWeightL, TimeWeight.Fast, dB100Value);
							break;
						
						case MeasIds.LeqCPB_L:
							onPressureLeq(CPBFreqWeightL, dB100Value);
							break;

						case MeasIds.ShortOverload_L1:
							if (dB100Value > shortOverloadMinValue) 
							{
								overloadData = true;
							}
							if (timer2) 
							{
								if (overloadData) 
								{
									shortOverload200msL |= overloadData;
									shortOverload1sL |= overloadData;
								}
							}
							if (timer0) 
							{
								// In stacked mode left overloads go out through the right-channel
								// events.
								if (Frontend.Settings.Stacked) 
								{
									if (onTimer0OverloadR != null) 
									{
										onTimer0OverloadR(shortOverload200msL);
									}
								} 
								else 
								{
									if (onTimer0OverloadL != null) 
									{
										onTimer0OverloadL(shortOverload200msL);
									}
								}
								shortOverload200msL = false;
							}
							if (timer3) 
							{
								if (Frontend.Settings.Stacked) 
								{
									onTimer3OverloadR(shortOverload1sL);
								} 
								else 
								{
									onTimer3OverloadL(shortOverload1sL);
								}
								shortOverload1sL = false;
							}
							break;
						
						// Stacked mode sends left overload data through the right event, as above.
						case MeasIds.Overload_L1:
							if (Frontend.Settings.Stacked) 
							{
								onOverloadDataR(dB100Value);
							} 
							else 
							{
								onOverloadDataL(dB100Value);
							}
							break;
					}
				}
			} 
			catch (Exception ex) 
			{
				// Logs the pair that failed and rethrows, so NewMeasurementData and its caller
				// still see the failure.
				DebugPrint.Trace("ERROR: exception in UpdateMeasurementValues() call, Message = \""
					+ex.Message+"\"id = "+id+", dB100Value = "+dB100Value+"Rethrowing...");
				throw ex;
			}
		}
		/// <summary>
		/// The finalize method of the SplitterSI class.
		/// </summary>
		~SplitterSI()
		{
			// Runs only if Dispose was not called; the false flag means only unmanaged cleanup in
			// the base should happen.
			Dispose(false);
		}
		
		/// <summary>
		/// The dispose method of the SplitterSI class.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Releases nothing of its own and forwards the disposing flag to the base.
			base.Dispose(disposing);
		}
	}
}
