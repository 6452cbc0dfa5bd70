/*
 * Turns the DSP result stream of (id, value) short pairs into left- and right-channel measurement
 * events, including CPB band values. NewMeasurementData walks each batch in the base class buffer.
 * It either dispatches each record through UpdateMeasurementValues or, while a footer has closed
 * only some of the open timers, holds the non-CPB records in dataBuffer and replays them once a
 * later footer closes the rest. UpdateMeasurementValues tracks timer frames: a header sets the
 * timer flags, the record after it fires the header events, data records go to handler fields
 * chosen by id and timer flags, and a footer fires footer events, sync info and stop handling.
 * Both methods share readState, the timer masks and flags, and the overload latches. After a
 * buffer overrun, once a timer-3 footer has arrived, NewMeasurementData stops the frontend, reads
 * on to a stop footer, notifies overrun handlers and resets all frame state.
 */
using System;
using System.Runtime.CompilerServices;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	internal class SplitterCPB : SplitterBase
	{
		/// <summary>
		/// Record kinds, taken from the low 7 bits of a record's id. The frame markers sit at 124
		/// to 127, above the data kinds.
		/// </summary>
		internal enum MeasIds
		{
			Header          = 124,
			Footer          = 125,
			ULan            = 126,
			I2C             = 127,

			/// <summary>
			/// Data kinds come in blocks of 16: L1 from 0, L2 from 16, R1 from 32 and R2 from 48.
			/// Within each block the offset gives the same measurement, so Leq is offset 6 in every
			/// block.
			/// </summary>
			Inst_F_L1       = 0,
			Min_F_L1        = 1,
			Max_F_L1        = 2,
			Inst_S_L1       = 3,
			Min_S_L1        = 4,
			Max_S_L1        = 5,
			Leq_L1          = 6,
			Inst_I_L1       = 7,
			Min_I_L1        = 8,
			Max_I_L1        = 9,
			Lim_L1          = 10,
			Peak_L1         = 11,
			Overload_L1     = 12,
			ShortLeq_L1     = 13,
			ShortPeak_L1    = 14,
			ShortOverload_L1= 15,
			Inst_F_L2       = 16,
			Min_F_L2        = 17,
			Max_F_L2        = 18,
			Inst_S_L2       = 19,
			Min_S_L2        = 20,
			Max_S_L2        = 21,
			Leq_L2          = 22,
			Inst_I_L2       = 23,
			Min_I_L2        = 24,
			Max_I_L2        = 25,
			Lim_L2          = 26,
			Peak_L2         = 27,
			Overload_L2     = 28,
			ShortLeq_L2     = 29,
			ShortPeak_L2    = 30,
			ShortOverload_L2= 31,
			Inst_F_R1       = 32,
			Min_F_R1        = 33,
			Max_F_R1        = 34,
			Inst_S_R1       = 35,
			Min_S_R1        = 36,
			Max_S_R1        = 37,
			Leq_R1          = 38,
			Inst_I_R1       = 39,
			Min_I_R1        = 40,
			Max_I_R1        = 41,
			Lim_R1          = 42,
			Peak_R1         = 43,
			Overload_R1     = 44,
			ShortLeq_R1     = 45,
			ShortPeak_R1    = 46,
			ShortOverload_R1= 47,
			Inst_F_R2       = 48,
			Min_F_R2        = 49,
			Max_F_R2        = 50,
			Inst_S_R2       = 51,
			Min_S_R2        = 52,
			Max_S_R2        = 53,
			Leq_R2          = 54,
			Inst_I_R2       = 55,
			Min_I_R2        = 56,
			Max_I_R2        = 57,
			Lim_R2          = 58,
			Peak_R2         = 59,
			Overload_R2     = 60,
			ShortLeq_R2     = 61,
			ShortPeak_R2    = 62,
			ShortOverload_R2= 63,
			/// <summary>
			/// The CPB kinds 64 to 77 form one contiguous range. NewMeasurementData relies on that
			/// range when it lets CPB records bypass buffering.
			/// </summary>
			InstCPB_F_L     = 64,
			MinCPB_F_L      = 65,
			MaxCPB_F_L      = 66,
			InstCPB_S_L     = 67,
			MinCPB_S_L      = 68,
			MaxCPB_S_L      = 69,
			LeqCPB_L        = 70,
			InstCPB_F_R     = 71,
			MinCPB_F_R      = 72,
			MaxCPB_F_R      = 73,
			InstCPB_S_R     = 74,
			MinCPB_S_R      = 75,
			MaxCPB_S_R      = 76,
			LeqCPB_R        = 77,
		}

		#region Variables
		/// <summary>
		/// Backing delegates for the events below. UpdateMeasurementValues invokes them directly.
		/// </summary>
		private BoolHandler		onSyncInfoL;
		private BoolHandler		onTimer0OverloadL;
		private BoolHandler		onTimer2OverloadL;
		private BoolHandler		onTimer3OverloadL;
		private DataFreqTimeHandler	onSuperLInstDataL;
		private DataFreqTimeHandler	onLInstDataL;
		private DataFreqTimeHandler	onLMaxDataL;
		private DataFreqTimeHandler	onLMinDataL;
		private DataFreqHandler	onLpkDataL;
		private DataHandler						onOverloadDataL;
		private DataFreqHandler	onLImDataL;
		private DataFreqHandler	onLeqDataL;
		private DataFreqHandler	onLeq100msDataL;
		private DataFreqTimeHandler	onLInstCPBDataL;
		private DataFreqTimeHandler	onLMaxCPBDataL;
		private DataFreqTimeHandler	onLMinCPBDataL;
		private DataFreqHandler	onLeqCPBDataL;
		private BoolHandler		onSyncInfoR;
		private BoolHandler		onTimer0OverloadR;
		private BoolHandler		onTimer2OverloadR;
		private BoolHandler		onTimer3OverloadR;
		private DataFreqTimeHandler	onSuperLInstDataR;
		private DataFreqTimeHandler	onLInstDataR;
		private DataFreqTimeHandler	onLMaxDataR;
		private DataFreqTimeHandler	onLMinDataR;
		private DataFreqHandler	onLpkDataR;
		private DataHandler						onOverloadDataR;
		private DataFreqHandler	onLImDataR;
		private DataFreqHandler	onLeqDataR;
		private DataFreqHandler	onLeq100msDataR;
		private DataFreqTimeHandler	onLInstCPBDataR;
		private DataFreqTimeHandler	onLMaxCPBDataR;
		private DataFreqTimeHandler	onLMinCPBDataR;
		private DataFreqHandler	onLeqCPBDataR;

		/// <summary>
		/// A ShortOverload record whose value is strictly greater than this constant counts as an
		/// overload.
		/// </summary>
		private const int	shortOverloadMinValue = (int)(-0x0E61L);
		/// <summary>
		/// Holds records kept back while a footer has left timers open, stored as consecutive
		/// id/value pairs.
		/// </summary>
		private short[]	dataBuffer;
		/// <summary>
		/// Single-bit masks for timers 0 to 3 in the upper bits of a header or footer value.
		/// timerBits is their OR.
		/// </summary>
		private ushort	timer0Bit, timer1Bit, timer2Bit, timer3Bit, timerBits;
		/// <summary>
		/// Timers named by the most recent dispatched header. UpdateMeasurementValues routes data
		/// records by these flags.
		/// </summary>
		private bool	timer0, timer1, timer2, timer3;
		/// <summary>
		/// Low two bits of the last dispatched record's value. Header and footer events receive it.
		/// </summary>
		private byte		dspMode;
		/// <summary>
		/// Makes the first timer-3 header after a start or reset set dspTime to one interval
		/// instead of adding to it.
		/// </summary>
		private bool	firstTimeDspTime;

		/// <summary>
		/// ReadFromDSP dispatches each record at once. BufferDSPData holds non-CPB records until
		/// the open frame is fully closed.
		/// </summary>
		private enum ReadState
		{
			ReadFromDSP = 0,
			BufferDSPData = 1
		}
		/// <summary>
		/// Set by a dispatched header, so that the next record is spent on firing the header
		/// events.
		/// </summary>
		private bool			timerHeader;
		private ReadState		readState;
		/// <summary>
		/// Timer bits of all headers dispatched since the last full close. A footer clears the bits
		/// it closes.
		/// </summary>
		private ushort		headerTimerMask;
		/// <summary>
		/// Count of shorts in dataBuffer, which is twice the number of held records.
		/// </summary>
		private int		dataBufferLength;
		/// <summary>
		/// Copy of headerTimerMask taken when a partial footer starts buffering. It supplies the
		/// timer bits of the combined footer.
		/// </summary>
		private ushort		footerTimerMask;
		/// <summary>
		/// Overload latches, set on timer-2 frames. The latch named 200ms is reported and cleared
		/// on timer-0 frames, and the one named 1s on timer-3 frames.
		/// </summary>
		private bool	shortOverload1sL;
		private bool	shortOverload200msL;
		private bool	shortOverload1sR;
		private bool	shortOverload200msR;
		/// <summary>
		/// A footer whose timer bits equal this value is handled as the stop footer, both in
		/// dispatch and in overrun recovery.
		/// </summary>
		private ushort		stopBit;
		/// <summary>
		/// Set when a header is buffered, so that its companion record is buffered with it whatever
		/// its kind.
		/// </summary>
		private bool	bufferTimerHeader;
		/// <summary>
		/// Bit mask tested against timer-3 footers to report sync. UpdateDspConst replaces the
		/// default.
		/// </summary>
		private int		gpSync;
		#endregion

		public SplitterCPB ()
			: base()
		{
			timer0 = false;
			timer1 = false;
			timer2 = false;
			timer3 = false;

			dataBuffer = new short[1000];
			timer0Bit = 4096;
			timer1Bit = 8192;
			timer2Bit = 16384;
			timer3Bit = 32768;
			// 61440 = 4096 + 8192 + 16384 + 32768, which is the OR of the four timer bits.
			timerBits = 61440;

			firstTimeDspTime = true;
			// Default sync mask until UpdateDspConst reads the DSP constant.
			gpSync = 4;

			BusyBufferLimit = 5.4F;
			BusyBufferLimitWarning = 10.72F;
		}

		/// <summary>
		/// Suppresses finalization, then releases through Dispose(bool), which only forwards to the
		/// base class.
		/// </summary>
		public override void Dispose ()
		{
			GC.SuppressFinalize (this);
			Dispose (true);
		}

		/// <summary>
		/// Processes length shorts from buffer as id/value pairs. Overrun recovery overwrites
		/// buffer, length and failed, and sets length to 0 so that this loop ends after it.
		/// </summary>
		protected override void NewMeasurementData (ref int length, ref bool failed)
		{
			short dB100Value, id;
			byte vrsta;

			for (int index = 0; index < length; index += 2)
			{
				id = buffer[index];
				dB100Value = buffer[index + 1];
				// Only the low 7 bits choose the kind, so ids that differ by 128 are handled
				// alike.
				vrsta = (byte) (id & 127);

				switch (readState)
				{
					case ReadState.BufferDSPData:
						// The companion record is kept right after its header, because replay
						// needs it in that position to fire the header events.
						if (bufferTimerHeader)
						{
							bufferTimerHeader = false;
							dataBuffer[dataBufferLength++] = id;
							dataBuffer[dataBufferLength++] = dB100Value;
						}
						else if (vrsta >= (byte) MeasIds.InstCPB_F_L && vrsta <= (byte) MeasIds.LeqCPB_R)
						{
							UpdateMeasurementValues (dB100Value, id);
						}
						else if (vrsta == (byte) MeasIds.Header)
						{
							bufferTimerHeader = true;
							dataBuffer[dataBufferLength++] = id;
							dataBuffer[dataBufferLength++] = dB100Value;
						}
						else if (vrsta == (byte) MeasIds.Footer)
						{
							// If bits are still set, the footer is kept in the buffer and replayed
							// in order later, without the timers that the open frame still had:
							// the combined footer closes those.
							ushort closedBits = (ushort) (dB100Value & headerTimerMask);
							headerTimerMask &= (ushort) ~(dB100Value & timerBits); // briši bitove ulanog footer-a
							// Example: a frame opened with 0x5000 (timers 0 and 2), and a footer
							// 0x1000 started buffering and left 0x4000 open. A later footer 0x4000
							// gives closedBits 0x4000 and a mask of 0, so this branch runs.
							if (headerTimerMask == 0)
							{
								// The timer bits come from footerTimerMask and the other bits from
								// this footer. With footerTimerMask 0x5000 and a footer 0x4003 the
								// result is 0x5003, so the footers for timers 0 and 2 fire
								// together with dspMode 3.
								short footerValue = (short) ((footerTimerMask & timerBits) | (dB100Value & ~timerBits));
								// Switches state before dispatching, so that a replayed footer
								// that leaves timers open can set BufferDSPData again, which the
								// loop condition then detects.
								readState = ReadState.ReadFromDSP;
								UpdateMeasurementValues (footerValue, id);
								int i = 0;
								// Replays the held pairs in arrival order. i advances by two for
								// each record.
								for (; i < dataBufferLength && readState == ReadState.ReadFromDSP; )
								{
									id = dataBuffer[i++];
									dB100Value = dataBuffer[i++];
									UpdateMeasurementValues (dB100Value, id);
								}
								// A footer in the replayed data may have set BufferDSPData again.
								// The records after it stay held back in order.
								if (readState == ReadState.BufferDSPData)
								{
									// Array.Copy handles a source and destination that overlap in
									// one array, so the unreplayed tail moves to the front
									// unchanged.
									Array.Copy (dataBuffer, i, dataBuffer, 0, dataBufferLength - i);
									dataBufferLength -= i;
								}
								else
									dataBufferLength = 0;
							}
							else if (closedBits == 0 || (dB100Value & timerBits) != closedBits)
							{
								dataBuffer[dataBufferLength++] = id;
								dataBuffer[dataBufferLength++] = (short) (dB100Value & ~closedBits);
							}
						}
						else
						{
							// Every other record waits in dataBuffer in arrival order.
							dataBuffer[dataBufferLength++] = id;
							dataBuffer[dataBufferLength++] = dB100Value;
						}
						break;

					case ReadState.ReadFromDSP:
						UpdateMeasurementValues (dB100Value, id);
						break;
				}

				// UpdateMeasurementValues sets BufferOverrunDataFinished on a timer-3 footer while
				// BufferOverrun holds, so recovery begins after a completed timer-3 frame.
				if (BufferOverrun && BufferOverrunDataFinished)
				{
					((FrontendCPB) Frontend).StopMeasurement ();
					var bHeaderFoundSync = false;
					var bMessageEndedSync = false;
					// Reads further DSP batches until a stop footer appears outside a
					// header-companion position. The records read here are discarded.
					while (!bMessageEndedSync)
					{
						setupInterface.WaitForNewData (out length, out failed);
						try
						{
							// Overwrites the length given by WaitForNewData with dataBufferSize
							// before the read. The length left by ReadDspResult then bounds the
							// scan.
							length = dataBufferSize;
							setupInterface.ReadDspResult (buffer, ref length);
						}
						catch
						{
							// A failed read flags BufferOverrun again and is traced, and the loop
							// keeps waiting for data.
							BufferOverrun = true;
							DebugPrint.Trace ("FrontEnd BufferOverrun");
						}

						for (int i = 0; i < length; i += 2)
						{
							id = buffer[i];
							dB100Value = buffer[i + 1];
							vrsta = (byte) (id & 127);

							// A header sets bHeaderFoundSync, so the next record, its companion,
							// is skipped even if it looks like a footer. That record then clears
							// the flag.
							if (!bHeaderFoundSync)
							{
								if (vrsta == (byte) MeasIds.Footer)
								{
									// A footer whose timer bits differ from stopBit is skipped. A
									// match ends both the scan and the while loop.
									if (((ushort) dB100Value & timerBits) != stopBit)
										continue;
									bMessageEndedSync = true;
									break;
								}
								else if (vrsta == (byte) MeasIds.Header)
								{
									bHeaderFoundSync = true;
									continue;
								}
							}
							else
								bHeaderFoundSync = false;
						}
					}
					// Each entry of the base class handler array is cast to BufferOverrunHandler
					// and called with no arguments.
					var onBufferOverrunEventHandlers0 = onBufferOverrunEventHandlers;
					for (var i = 0; i < onBufferOverrunEventHandlers0.Length; i++)
						((BufferOverrunHandler) onBufferOverrunEventHandlers0[i]) ();

					// The sound buffer is flushed and the measurement paused only after the
					// overrun handlers have run.
					setupInterface.FlushSoundBuffer ();
					((FrontendCPB) Frontend).PauseMeasurement ();

					// Resets the same frame state as the stop footer, plus the overrun flags and
					// timer flags. The overload latches and timerHeader keep their values.
					BufferOverrun = false;
					BufferOverrunDataFinished = false;
					length = 0;
					dspTime = 0;
					firstTimeDspTime = true;
					readState = ReadState.ReadFromDSP;
					dataBufferLength = 0;
					headerTimerMask = 0;
					footerTimerMask = 0;
					timer0 = false;
					timer1 = false;
					timer2 = false;
					timer3 = false;
					bufferTimerHeader = false;
				}
			}
		}


		/// <summary>
		/// Reads the DSP constant and shifts it right by 8 to get the sync mask. For example,
		/// 0x0400 becomes 4, the default.
		/// </summary>
		internal void UpdateDspConst ()
		{
			setupInterface.GetDspCon ("ConHeFoGPSync", out gpSync);
			gpSync >>= 8;
		}

		/// <summary>
		/// Dispatches one record, using the timer flags of the latest header to decide which events
		/// fire. Any exception is traced with the id and value and then rethrown to
		/// NewMeasurementData.
		/// </summary>
		private void UpdateMeasurementValues (short dB100Value, short id)
		{
			try
			{
				// The record after a header is not dispatched as data. It fires header events for
				// each flagged timer in the order 0, 1, 2, 3, with dspMode taken from the header
				// value.
				if (timerHeader == true)
				{
					timerHeader = false;

					if (timer0)
					{
						var onTimer0HeaderEventHandlers0 = onTimer0HeaderEventHandlers;
						for (var i = 0; i < onTimer0HeaderEventHandlers0.Length; i++)
							((HeaderHandler) onTimer0HeaderEventHandlers0[i]) (dspMode);
					}

					if (timer1)
					{
						var onTimer1HeaderEventHandlers0 = onTimer1HeaderEventHandlers;
						for (var i = 0; i < onTimer1HeaderEventHandlers0.Length; i++)
							((HeaderHandler) onTimer1HeaderEventHandlers0[i]) (dspMode);
					}

					if (timer2)
					{
						var onTimer2HeaderEventHandlers0 = onTimer2HeaderEventHandlers;
						for (var i = 0; i < onTimer2HeaderEventHandlers0.Length; i++)
							((HeaderHandler) onTimer2HeaderEventHandlers0[i]) (dspMode);
					}

					if (timer3)
					{
						// Three timer-3 headers after a reset leave dspTime at three times
						// dspTimeInterval.
						if (firstTimeDspTime)
						{
							firstTimeDspTime = false;
							dspTime = dspTimeInterval;
						}
						else
							dspTime += dspTimeInterval; // MAKE SURE MASTER TIMER3 IS SET
						var onTimer3HeaderEventHandlers0 = onTimer3HeaderEventHandlers;
						for (var i = 0; i < onTimer3HeaderEventHandlers0.Length; i++)
							((HeaderHandler) onTimer3HeaderEventHandlers0[i]) (dspMode);
					}
				}
				else
				{
					bool shortOverload = false;
					var vrsta = (MeasIds) (id & 127);
					// Every record sets dspMode, data records included, so header and footer
					// events carry the low two bits of their own record.
					dspMode = (byte) ((ushort) dB100Value & 0x0003);

					switch (vrsta)
					{
						// ULan and I2C records are ignored. Kinds with no case here (Peak and
						// ShortPeak for L2 and R2, Overload and ShortOverload for L2 and R2,
						// undefined values) also have no effect.
						case MeasIds.ULan:
						case MeasIds.I2C:
							break;

						// The flags are replaced by this header's bits, while headerTimerMask adds
						// them to bits still open. A value of 0x9000 sets timer0 and timer3.
						case MeasIds.Header:
							timerHeader = true;
							timer0 = false;
							timer1 = false;
							timer2 = false;
							headerTimerMask |= (ushort) ((ushort) dB100Value & timerBits);
							timer3 = false;
							if (((ushort) dB100Value & timer0Bit) == timer0Bit)
								timer0 = true;
							if (((ushort) dB100Value & timer1Bit) == timer1Bit)
								timer1 = true;
							if (((ushort) dB100Value & timer2Bit) == timer2Bit)
								timer2 = true;
							if (((ushort) dB100Value & timer3Bit) == timer3Bit)
								timer3 = true;
							break;

						case MeasIds.Footer:
							// Timers still open once this footer's bits are removed. For example,
							// open 0x5000 and footer 0x1000 give 0x4000.
							ushort timerMaskNow = (ushort) (headerTimerMask & ~(dB100Value & timerBits));
							if (timerMaskNow != 0)
							{
								// Footer events are held back. footerTimerMask keeps every timer
								// open now, including those this footer closes, so the later
								// combined footer fires them all.
								footerTimerMask = headerTimerMask;
								headerTimerMask &= (ushort) (~dB100Value & timerBits);		// briši ulane bitove
								readState = ReadState.BufferDSPData;
							}
							else
							{
								// Full close: footer events fire for timers 0, 2, 3 and 1 in that
								// order, then the stop check runs, all with this footer's dspMode.
								headerTimerMask = 0;
								if (((ushort) dB100Value & timer0Bit) == timer0Bit)
								{
									var onTimer0FooterEventHandlers0 = onTimer0FooterEventHandlers;
									for (var i = 0; i < onTimer0FooterEventHandlers0.Length; i++)
										((FooterHandler) onTimer0FooterEventHandlers0[i]) (dspMode);
								}

								if (((ushort) dB100Value & timer2Bit) == timer2Bit)
								{
									var onTimer2FooterEventHandlers0 = onTimer2FooterEventHandlers;
									for (var i = 0; i < onTimer2FooterEventHandlers0.Length; i++)
										((FooterHandler) onTimer2FooterEventHandlers0[i]) (dspMode);
								}

								if (((ushort) dB100Value & timer3Bit) == timer3Bit)
								{
									// Sync holds when every bit of gpSync is set in the footer.
									// With the default 4, footer 0x8004 reports true and 0x8000
									// reports false, on both channels.
									if (((ushort) dB100Value & (ushort) gpSync) == (ushort) gpSync)
									{
										onSyncInfoL (true);
										onSyncInfoR (true);
									}
									else
									{
										onSyncInfoL (false);
										onSyncInfoR (false);
									}

									var onTimer3FooterEventHandlers0 = onTimer3FooterEventHandlers;
									for (var i = 0; i < onTimer3FooterEventHandlers0.Length; i++)
										((FooterHandler) onTimer3FooterEventHandlers0[i]) (dspMode);

									if (BufferOverrun)
										BufferOverrunDataFinished = true;
								}

								if (((ushort) dB100Value & timer1Bit) == timer1Bit)
								{
									var onTimer1FooterEventHandlers0 = onTimer1FooterEventHandlers;
									for (var i = 0; i < onTimer1FooterEventHandlers0.Length; i++)
										((FooterHandler) onTimer1FooterEventHandlers0[i]) (dspMode);
								}

								// The stop footer flushes sound, notifies stop handlers and resets
								// dspTime, the buffering state and the masks, so the next
								// measurement starts fresh.
								if (((ushort) dB100Value & timerBits) == stopBit)
								{
									setupInterface.FlushSoundBuffer ();

									var onStopFooterEventHandlers0 = onStopFooterEventHandlers;
									for (var i = 0; i < onStopFooterEventHandlers0.Length; i++)
										((FooterHandler) onStopFooterEventHandlers0[i]) (dspMode);

									dspTime = 0;
									firstTimeDspTime = true;
									readState = ReadState.ReadFromDSP;
									dataBufferLength = 0;
									headerTimerMask = 0;
									footerTimerMask = 0;
									bufferTimerHeader = false;
								}
								break;
							}
							break;

						// Inst records fire the SuperL event in timer-1 frames and the LInst event
						// in timer-2 frames. A frame with both bits set fires both.
						case MeasIds.Inst_F_R1:
							if (timer1)
								onSuperLInstDataR (FreqWeightR1, TimeWeight.Fast, dB100Value);
							if (timer2)
								onLInstDataR (FreqWeightR1, TimeWeight.Fast, dB100Value);
							break;

						// Min, Max, Leq, Lim, Peak and ShortLeq records fire whatever the timer
						// flags are.
						case MeasIds.Min_F_R1:
							onLMinDataR (FreqWeightR1, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Max_F_R1:
							onLMaxDataR (FreqWeightR1, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Inst_S_R1:
							if (timer1)
								onSuperLInstDataR (FreqWeightR1, TimeWeight.Slow, dB100Value);
							if (timer2)
								onLInstDataR (FreqWeightR1, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Min_S_R1:
							onLMinDataR (FreqWeightR1, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Max_S_R1:
							onLMaxDataR (FreqWeightR1, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Leq_R1:
							onLeqDataR (FreqWeightR1, dB100Value);
							break;

						case MeasIds.Inst_I_R1:
							if (timer2)
								onLInstDataR (FreqWeightR1, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Min_I_R1:
							onLMinDataR (FreqWeightR1, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Max_I_R1:
							onLMaxDataR (FreqWeightR1, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Lim_R1:
							onLImDataR (FreqWeightR1, dB100Value);
							break;

						// Peak uses PeakFreqWeightR, not the R1 weighting.
						case MeasIds.Peak_R1:
							onLpkDataR (PeakFreqWeightR, dB100Value);
							break;

						case MeasIds.ShortLeq_R1:
							onLeq100msDataR (FreqWeightR1, dB100Value);
							break;

						// R2 instantaneous values go out only in timer-2 frames and never to the
						// SuperL event.
						case MeasIds.Inst_F_R2:
							if (timer2)
								onLInstDataR (FreqWeightR2, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Min_F_R2:
							onLMinDataR (FreqWeightR2, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Max_F_R2:
							onLMaxDataR (FreqWeightR2, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Inst_S_R2:
							if (timer2)
								onLInstDataR (FreqWeightR2, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Min_S_R2:
							onLMinDataR (FreqWeightR2, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Max_S_R2:
							onLMaxDataR (FreqWeightR2, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Leq_R2:
							onLeqDataR (FreqWeightR2, dB100Value);
							break;

						case MeasIds.Inst_I_R2:
							if (timer2)
								onLInstDataR (FreqWeightR2, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Min_I_R2:
							onLMinDataR (FreqWeightR2, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Max_I_R2:
							onLMaxDataR (FreqWeightR2, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Lim_R2:
							onLImDataR (FreqWeightR2, dB100Value);
							break;

						case MeasIds.ShortLeq_R2:
							onLeq100msDataR (FreqWeightR2, dB100Value);
							break;

						// CPB records use the CPB weighting and fire without any timer condition.
						case MeasIds.InstCPB_F_R:
							onLInstCPBDataR (CPBFreqWeightR, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.MinCPB_F_R:
							onLMinCPBDataR (CPBFreqWeightR, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.MaxCPB_F_R:
							onLMaxCPBDataR (CPBFreqWeightR, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.InstCPB_S_R:
							onLInstCPBDataR (CPBFreqWeightR, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.MinCPB_S_R:
							onLMinCPBDataR (CPBFreqWeightR, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.MaxCPB_S_R:
							onLMaxCPBDataR (CPBFreqWeightR, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.LeqCPB_R:
							onLeqCPBDataR (CPBFreqWeightR, dB100Value);
							break;

						// The overload latches are set before they are reported, so an overloaded
						// record in a frame with timers 2 and 0 reports true at once. When
						// stacked, nothing from R1 is reported, but the latches are still set and
						// cleared.
						case MeasIds.ShortOverload_R1:
							if (dB100Value > shortOverloadMinValue)
								shortOverload = true;
							if (timer2)
							{
								if (!Frontend.Settings.Stacked)
									onTimer2OverloadR (shortOverload);
								if (shortOverload)
								{
									shortOverload200msR |= shortOverload;
									shortOverload1sR |= shortOverload;
								}
							}

							if (timer0)
							{
								if (!Frontend.Settings.Stacked && onTimer0OverloadR != null)
									onTimer0OverloadR (shortOverload200msR);
								shortOverload200msR = false;
							}

							if (timer3)
							{
								if (!Frontend.Settings.Stacked)
									onTimer3OverloadR (shortOverload1sR);
								shortOverload1sR = false;
							}
							break;

						// Reported only in two-channel mode. When stacked, the R handler receives
						// Overload_L1 instead.
						case MeasIds.Overload_R1:
							if (!Frontend.Settings.Stacked)
								onOverloadDataR (dB100Value);
							break;

						case MeasIds.Inst_F_L1:
							if (timer1)
								onSuperLInstDataL (FreqWeightL1, TimeWeight.Fast, dB100Value);
							if (timer2)
								onLInstDataL (FreqWeightL1, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Min_F_L1:
							onLMinDataL (FreqWeightL1, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Max_F_L1:
							onLMaxDataL (FreqWeightL1, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Inst_S_L1:
							if (timer1)
								onSuperLInstDataL (FreqWeightL1, TimeWeight.Slow, dB100Value);
							if (timer2)
								onLInstDataL (FreqWeightL1, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Min_S_L1:
							onLMinDataL (FreqWeightL1, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Max_S_L1:
							onLMaxDataL (FreqWeightL1, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Leq_L1:
							onLeqDataL (FreqWeightL1, dB100Value);
							break;

						case MeasIds.Inst_I_L1:
							if (timer2)
								onLInstDataL (FreqWeightL1, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Min_I_L1:
							onLMinDataL (FreqWeightL1, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Max_I_L1:
							onLMaxDataL (FreqWeightL1, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Lim_L1:
							onLImDataL (FreqWeightL1, dB100Value);
							break;

						case MeasIds.Peak_L1:
							onLpkDataL (PeakFreqWeightL, dB100Value);
							break;

						case MeasIds.ShortLeq_L1:
							onLeq100msDataL (FreqWeightL1, dB100Value);
							break;

						case MeasIds.Inst_F_L2:
							if (timer2)
								onLInstDataL (FreqWeightL2, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Min_F_L2:
							onLMinDataL (FreqWeightL2, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Max_F_L2:
							onLMaxDataL (FreqWeightL2, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.Inst_S_L2:
							if (timer2)
								onLInstDataL (FreqWeightL2, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Min_S_L2:
							onLMinDataL (FreqWeightL2, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Max_S_L2:
							onLMaxDataL (FreqWeightL2, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.Leq_L2:
							onLeqDataL (FreqWeightL2, dB100Value);
							break;

						case MeasIds.Inst_I_L2:
							if (timer2)
								onLInstDataL (FreqWeightL2, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Min_I_L2:
							onLMinDataL (FreqWeightL2, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Max_I_L2:
							onLMaxDataL (FreqWeightL2, TimeWeight.Impulse, dB100Value);
							break;

						case MeasIds.Lim_L2:
							onLImDataL (FreqWeightL2, dB100Value);
							break;

						case MeasIds.ShortLeq_L2:
							onLeq100msDataL (FreqWeightL2, dB100Value);
							break;

						case MeasIds.InstCPB_F_L:
							onLInstCPBDataL (CPBFreqWeightL, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.MinCPB_F_L:
							onLMinCPBDataL (CPBFreqWeightL, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.MaxCPB_F_L:
							onLMaxCPBDataL (CPBFreqWeightL, TimeWeight.Fast, dB100Value);
							break;

						case MeasIds.InstCPB_S_L:
							onLInstCPBDataL (CPBFreqWeightL, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.MinCPB_S_L:
							onLMinCPBDataL (CPBFreqWeightL, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.MaxCPB_S_L:
							onLMaxCPBDataL (CPBFreqWeightL, TimeWeight.Slow, dB100Value);
							break;

						case MeasIds.LeqCPB_L:
							onLeqCPBDataL (CPBFreqWeightL, dB100Value);
							break;

						// Mirrors ShortOverload_R1 using the left latches. When stacked, the
						// reports go to the R handlers.
						case MeasIds.ShortOverload_L1:
							if (dB100Value > shortOverloadMinValue)
								shortOverload = true;
							if (timer2)
							{
								if (Frontend.Settings.Stacked)
									onTimer2OverloadR (shortOverload);
								else
									onTimer2OverloadL (shortOverload);
								if (shortOverload)
								{
									shortOverload200msL |= shortOverload;
									shortOverload1sL |= shortOverload;
								}
							}

							if (timer0)
							{
								if (Frontend.Settings.Stacked)
								{
									if (onTimer0OverloadR != null)
										onTimer0OverloadR (shortOverload200msL);
								}
								else
								{ // 2 channel
									if (onTimer0OverloadL != null)
										onTimer0OverloadL (shortOverload200msL);
								}
								shortOverload200msL = false;
							}

							if (timer3)
							{
								if (Frontend.Settings.Stacked)
									onTimer3OverloadR (shortOverload1sL);
								else
									onTimer3OverloadL (shortOverload1sL);
								shortOverload1sL = false;
							}
							break;

						case MeasIds.Overload_L1:
							if (Frontend.Settings.Stacked)
								onOverloadDataR (dB100Value);
							else        // 2-channel
								onOverloadDataL (dB100Value);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				DebugPrint.Trace ("ERROR: exception in UpdateMeasurementValues() call, " +
				                  "Message = \"" + ex.Message + "\"" +
				                  "id = " + id + ", dB100Value = " + dB100Value +
				                  ", ToString=" + ex.ToString () +
				                  ",Rethrowing... ");
				throw (ex);
			}
		}
		/// <summary>
		/// Add and remove lock on the instance and combine delegates into the backing field.
		/// Raising is not locked. Most fields are invoked without a null check, so subscribe before
		/// data flows, or the failure is traced and rethrown.
		/// </summary>
		public event BoolHandler OnSyncInfoL				// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onSyncInfoL = (BoolHandler) Delegate.Combine (onSyncInfoL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onSyncInfoL = (BoolHandler) Delegate.Remove (onSyncInfoL, value);
			}
		}
		/// <summary>
		/// Raised with the left 200ms latch on timer-0 frames in two-channel mode. It is one of the
		/// few fields checked for null before raising.
		/// </summary>
		public event BoolHandler OnTimer0OverloadL		// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onTimer0OverloadL = (BoolHandler) Delegate.Combine (onTimer0OverloadL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onTimer0OverloadL = (BoolHandler) Delegate.Remove (onTimer0OverloadL, value);
			}
		}
		/// <summary>
		/// Raised for each ShortOverload_L1 record in a timer-2 frame, in two-channel mode.
		/// </summary>
		public event BoolHandler OnTimer2OverloadL		// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onTimer2OverloadL = (BoolHandler) Delegate.Combine (onTimer2OverloadL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onTimer2OverloadL = (BoolHandler) Delegate.Remove (onTimer2OverloadL, value);
			}
		}
		/// <summary>
		/// Raised with the left 1s latch on timer-3 frames in two-channel mode, after which the
		/// latch is cleared.
		/// </summary>
		public event BoolHandler OnTimer3OverloadL		// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onTimer3OverloadL = (BoolHandler) Delegate.Combine (onTimer3OverloadL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onTimer3OverloadL = (BoolHandler) Delegate.Remove (onTimer3OverloadL, value);
			}
		}
		/// <summary>
		/// Receives L1 fast and slow instantaneous values in timer-1 frames.
		/// </summary>
		public event DataFreqTimeHandler OnSuperLInstDataL	// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onSuperLInstDataL = (DataFreqTimeHandler) Delegate.Combine (onSuperLInstDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onSuperLInstDataL = (DataFreqTimeHandler) Delegate.Remove (onSuperLInstDataL, value);
			}
		}
		/// <summary>
		/// Receives L1 and L2 instantaneous values for all three time weights in timer-2 frames.
		/// </summary>
		public event DataFreqTimeHandler OnLInstDataL		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLInstDataL = (DataFreqTimeHandler) Delegate.Combine (onLInstDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLInstDataL = (DataFreqTimeHandler) Delegate.Remove (onLInstDataL, value);
			}
		}
		/// <summary>
		/// Receives L1 and L2 maxima for every time weight, with no timer condition.
		/// </summary>
		public event DataFreqTimeHandler OnLMaxDataL		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMaxDataL = (DataFreqTimeHandler) Delegate.Combine (onLMaxDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMaxDataL = (DataFreqTimeHandler) Delegate.Remove (onLMaxDataL, value);
			}
		}
		public event DataFreqTimeHandler OnLMinDataL		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMinDataL = (DataFreqTimeHandler) Delegate.Combine (onLMinDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMinDataL = (DataFreqTimeHandler) Delegate.Remove (onLMinDataL, value);
			}
		}
		/// <summary>
		/// Fed only by Peak_L1, with PeakFreqWeightL.
		/// </summary>
		public event DataFreqHandler OnLpkDataL			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLpkDataL = (DataFreqHandler) Delegate.Combine (onLpkDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLpkDataL = (DataFreqHandler) Delegate.Remove (onLpkDataL, value);
			}
		}
		/// <summary>
		/// Receives Overload_L1 values only when the settings are not stacked.
		/// </summary>
		public event DataHandler OnOverloadDataL		// void (double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onOverloadDataL = (DataHandler) Delegate.Combine (onOverloadDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onOverloadDataL = (DataHandler) Delegate.Remove (onOverloadDataL, value);
			}
		}
		public event DataFreqHandler OnLImDataL			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLImDataL = (DataFreqHandler) Delegate.Combine (onLImDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLImDataL = (DataFreqHandler) Delegate.Remove (onLImDataL, value);
			}
		}
		public event DataFreqHandler OnLeqDataL			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLeqDataL = (DataFreqHandler) Delegate.Combine (onLeqDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLeqDataL = (DataFreqHandler) Delegate.Remove (onLeqDataL, value);
			}
		}
		/// <summary>
		/// Fed by ShortLeq_L1 and ShortLeq_L2.
		/// </summary>
		public event DataFreqHandler OnLeq100msDataL		// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLeq100msDataL = (DataFreqHandler) Delegate.Combine (onLeq100msDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLeq100msDataL = (DataFreqHandler) Delegate.Remove (onLeq100msDataL, value);
			}
		}
		/// <summary>
		/// Fed by InstCPB_F_L and InstCPB_S_L with CPBFreqWeightL, whatever the timer flags.
		/// </summary>
		public event DataFreqTimeHandler OnLInstCPBDataL	// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLInstCPBDataL = (DataFreqTimeHandler) Delegate.Combine (onLInstCPBDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLInstCPBDataL = (DataFreqTimeHandler) Delegate.Remove (onLInstCPBDataL, value);
			}
		}
		public event DataFreqTimeHandler OnLMaxCPBDataL		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMaxCPBDataL = (DataFreqTimeHandler) Delegate.Combine (onLMaxCPBDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMaxCPBDataL = (DataFreqTimeHandler) Delegate.Remove (onLMaxCPBDataL, value);
			}
		}
		public event DataFreqTimeHandler OnLMinCPBDataL		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMinCPBDataL = (DataFreqTimeHandler) Delegate.Combine (onLMinCPBDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMinCPBDataL = (DataFreqTimeHandler) Delegate.Remove (onLMinCPBDataL, value);
			}
		}
		public event DataFreqHandler OnLeqCPBDataL			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLeqCPBDataL = (DataFreqHandler) Delegate.Combine (onLeqCPBDataL, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLeqCPBDataL = (DataFreqHandler) Delegate.Remove (onLeqCPBDataL, value);
			}
		}
		/// <summary>
		/// Raised together with OnSyncInfoL and with the same value on each full-close timer-3
		/// footer.
		/// </summary>
		public event BoolHandler OnSyncInfoR					// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onSyncInfoR = (BoolHandler) Delegate.Combine (onSyncInfoR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onSyncInfoR = (BoolHandler) Delegate.Remove (onSyncInfoR, value);
			}
		}
		/// <summary>
		/// Gets the R1 latch in two-channel mode and the L1 latch when stacked. Both paths check
		/// for null before raising.
		/// </summary>
		public event BoolHandler OnTimer0OverloadR			// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onTimer0OverloadR = (BoolHandler) Delegate.Combine (onTimer0OverloadR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onTimer0OverloadR = (BoolHandler) Delegate.Remove (onTimer0OverloadR, value);
			}
		}

		/// <summary>
		/// When stacked, it receives L1 short-overload reports, and R1 reports are suppressed.
		/// </summary>
		public event BoolHandler OnTimer2OverloadR			// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onTimer2OverloadR = (BoolHandler) Delegate.Combine (onTimer2OverloadR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onTimer2OverloadR = (BoolHandler) Delegate.Remove (onTimer2OverloadR, value);
			}
		}
		/// <summary>
		/// Gets the R1 1s latch in two-channel mode, or the L1 latch when stacked.
		/// </summary>
		public event BoolHandler OnTimer3OverloadR			// void (bool) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onTimer3OverloadR = (BoolHandler) Delegate.Combine (onTimer3OverloadR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onTimer3OverloadR = (BoolHandler) Delegate.Remove (onTimer3OverloadR, value);
			}
		}
		public event DataFreqTimeHandler OnSuperLInstDataR	// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onSuperLInstDataR = (DataFreqTimeHandler) Delegate.Combine (onSuperLInstDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onSuperLInstDataR = (DataFreqTimeHandler) Delegate.Remove (onSuperLInstDataR, value);
			}
		}
		public event DataFreqTimeHandler OnLInstDataR		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLInstDataR = (DataFreqTimeHandler) Delegate.Combine (onLInstDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLInstDataR = (DataFreqTimeHandler) Delegate.Remove (onLInstDataR, value);
			}
		}
		public event DataFreqTimeHandler OnLMaxDataR		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMaxDataR = (DataFreqTimeHandler) Delegate.Combine (onLMaxDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMaxDataR = (DataFreqTimeHandler) Delegate.Remove (onLMaxDataR, value);
			}
		}
		public event DataFreqTimeHandler OnLMinDataR		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMinDataR = (DataFreqTimeHandler) Delegate.Combine (onLMinDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMinDataR = (DataFreqTimeHandler) Delegate.Remove (onLMinDataR, value);
			}
		}
		public event DataFreqHandler OnLpkDataR			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLpkDataR = (DataFreqHandler) Delegate.Combine (onLpkDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLpkDataR = (DataFreqHandler) Delegate.Remove (onLpkDataR, value);
			}
		}
		/// <summary>
		/// Receives Overload_R1 in two-channel mode and Overload_L1 when stacked.
		/// </summary>
		public event DataHandler OnOverloadDataR		// void (double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onOverloadDataR = (DataHandler) Delegate.Combine (onOverloadDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onOverloadDataR = (DataHandler) Delegate.Remove (onOverloadDataR, value);
			}
		}
		public event DataFreqHandler OnLImDataR			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLImDataR = (DataFreqHandler) Delegate.Combine (onLImDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLImDataR = (DataFreqHandler) Delegate.Remove (onLImDataR, value);
			}
		}
		public event DataFreqHandler OnLeqDataR			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLeqDataR = (DataFreqHandler) Delegate.Combine (onLeqDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLeqDataR = (DataFreqHandler) Delegate.Remove (onLeqDataR, value);
			}
		}
		public event DataFreqHandler OnLeq100msDataR		// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLeq100msDataR = (DataFreqHandler) Delegate.Combine (onLeq100msDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLeq100msDataR = (DataFreqHandler) Delegate.Remove (onLeq100msDataR, value);
			}
		}
		public event DataFreqTimeHandler OnLInstCPBDataR	// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLInstCPBDataR = (DataFreqTimeHandler) Delegate.Combine (onLInstCPBDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLInstCPBDataR = (DataFreqTimeHandler) Delegate.Remove (onLInstCPBDataR, value);
			}
		}
		public event DataFreqTimeHandler OnLMaxCPBDataR		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMaxCPBDataR = (DataFreqTimeHandler) Delegate.Combine (onLMaxCPBDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMaxCPBDataR = (DataFreqTimeHandler) Delegate.Remove (onLMaxCPBDataR, value);
			}
		}
		public event DataFreqTimeHandler OnLMinCPBDataR		// void (FreqWeight, TimeWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLMinCPBDataR = (DataFreqTimeHandler) Delegate.Combine (onLMinCPBDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLMinCPBDataR = (DataFreqTimeHandler) Delegate.Remove (onLMinCPBDataR, value);
			}
		}
		/// <summary>
		/// Fed by LeqCPB_R with CPBFreqWeightR.
		/// </summary>
		public event DataFreqHandler OnLeqCPBDataR			// void (FreqWeight, double) function handler
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				onLeqCPBDataR = (DataFreqHandler) Delegate.Combine (onLeqCPBDataR, value);
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				onLeqCPBDataR = (DataFreqHandler) Delegate.Remove (onLeqCPBDataR, value);
			}
		}
		/// <summary>
		/// Runs only if Dispose() did not suppress finalization, and releases with disposing set to
		/// false.
		/// </summary>
		~SplitterCPB ()
		{
			Dispose (false);
		}

		/// <summary>
		/// Adds no cleanup of its own. The event fields and buffers are left for the garbage
		/// collector.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
	}
}
