/*
 * Turns a stream of 16-bit word pairs from a DSP into measurement callbacks, FFT spectrum blocks
 * and timer header/footer notifications. NewMeasurementData walks the shared buffer two words at a
 * time through a ReadState machine. FFT blocks are parsed field by field and their spectrum words
 * gathered into allFFTSpectrum. Every other block is handed pair by pair to
 * UpdateMeasurementValues, which dispatches on the 7-bit id. Parsing state (readState,
 * lengthOfChunk, count, bufferCount, timer flags, trigger latches) lives in fields and carries
 * over between calls, so a block may span several buffers.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for Splitter.
	/// </summary>
	internal class SplitterFFT : SplitterBase
	{
		private const int SHORT_PER_CHUNK = 2;
		private ReadState readState = ReadState.ReadDSPHeader;
		/// <summary>
		/// Masks applied to a header or footer value word: 0x4000 marks a timer2 block, 0x8000 a
		/// timer3 block (and the FFT bit), and 0xF000 keeps the top four timer bits.
		/// </summary>
		private ushort timer2Bit = 0x4000;
		private ushort timer3Bit = 0x8000;
		private ushort timerFFTBit = 0x8000;
		private ushort timerBits = 0xF000;
		/// <summary>
		/// Ids carried in the low 7 bits of the first word of each pair; UpdateMeasurementValues
		/// switches on them.
		/// </summary>
		private enum MeasIds
		{
			Lim_L1 = 10,
			Overload_L1 = 12,
			ShortOverload_L1 = 15,

			Lim_L2 = 26,
			Overload_L2 = 28,
			ShortOverload_L2 = 31,

			Min_F_R1 = 33,
			Max_F_R1 = 34,
			Leq_R1 = 38,
			Lim_R1 = 42,
			Peak_R1 = 43,
			Overload_R1 = 44,
			ShortOverload_R1 = 47,

			Min_F_R2 = 49,
			Max_F_R2 = 50,
			Leq_R2 = 54,
			Lim_R2 = 58,
			Peak_R2 = 59,
			Overload_R2 = 60,
			ShortOverload_R2 = 63,

			FFTHeader = 121,
			Header = 124,
			Footer = 125,

			FFT_Spectrum = 120,

			IRpm = 27,
			ShortLeq_R1 = 45,
			ShortLeq_R2 = 61,
			Inst_F_R1 = 32,
			Inst_F_R2 = 48
		};

		private const int FFTHEADERSIZE = 5;

		/// <summary>
		/// Makes the first timer3 header set dspTime to one interval instead of adding to it; a
		/// stop footer sets it back to true.
		/// </summary>
		private bool firstTimeDspTime = true;

		/// <summary>
		/// Hold counters that are reloaded with 5 whenever a trigger is seen; they count down on
		/// later timer2 footers before false is reported.
		/// </summary>
		private int external_flag_timer;
		private int internal_flag_timer;

		private AllFFTData allFFTSpectrumData;
		private DataFreqHandler leq100msData;
		private DataFreqTimeHandler lInstData;

		private DataFreqHandler leqData;

		private DataFreqHandler lpkData;

		private DataFreqTimeHandler lMaxData;

		private DataFreqTimeHandler lMinData;

		private DataFreqHandler lImData;
		private BoolHandler timer3OverloadData;
		private DataHandler overloadData;

		private LRpmHandler lRpmData;
		private IRpmHandler iRpmData;


		private TriggerFlagHandler internalTriggerFlagData;
		private TriggerFlagHandler externalTriggerFlagData;

		private SpectrumNoHandler spectrumNoData;
		private TriggerNoHandler triggerNoData;

		private byte dspMode;

		/// <summary>
		/// Accumulates the top four timer bits of each header and FFT header by OR, and is cleared
		/// only by a stop footer.
		/// </summary>
		private ushort headerTimerMask;

		private ushort stopBit;
		/// <summary>
		/// Number of words still expected in the current FFT block. The length word sets it, and
		/// each later header field lowers it by one.
		/// </summary>
		private int lengthOfChunk;
		private int blockNumber;
		private int numberOfSpectres;
		private float latchedrpm;
		private int numberOfOverloadedSpectres;
		/// <summary>
		/// Number of spectrum values collected so far; when it reaches lengthOfChunk, the block is
		/// delivered.
		/// </summary>
		private Int32 count;
		private Boolean timer2;
		private Boolean timer3;
		/// <summary>
		/// Set by a Header word so that the next pair is taken to raise the timer2/timer3 header
		/// events rather than being dispatched by id.
		/// </summary>
		private Boolean timerHeader;
		private Int32 trigger_flag;
		private Int32 isValid;
		/// <summary>
		/// A ShortOverload_L1 value above this threshold counts as a short overload.
		/// </summary>
		private Int32 shortOverloadMinValue = -3681;
		/// <summary>
		/// Short-overload latch: ORed during timer2 blocks, then reported and cleared on timer3
		/// blocks.
		/// </summary>
		private Boolean shortOverload1s;
		public Boolean internalTriggerFlag;
		public Boolean externalTriggerFlag;
		/// <summary>
		/// Trigger latches ORed from the header and footer of timer2 blocks. The footer of that
		/// block reads and clears them.
		/// </summary>
		private Boolean extrig_header_flag;
		private Boolean extrig_footer_flag;
		private Boolean intrig_header_flag;
		private Boolean intrig_footer_flag;

		/// <summary>
		/// The header word and its paired value combined as (value &lt;&lt; 8) | id word. Footer
		/// handling reuses this value, so it belongs to the block that started with the last
		/// header.
		/// </summary>
		private Int32 HeaderValue;
		private Int32 FFTHeaderValue;
		/// <summary>
		/// Collects one FFT spectrum (up to 12802 values), whichever of the two paths fills it.
		/// </summary>
		private Int16[] allFFTSpectrum = new Int16[12802];
		private int bufferCount = 0;

		/// <summary>
		/// Bit masks compared against HeaderValue; a flag counts as set only when every bit of the
		/// mask is present.
		/// </summary>
		internal int ConHeFoTaFlaTac;
		internal int ConFFTDIV;
		internal int ConHeFoTaFlaSig;
		internal int ConHeFoTaTrg;

		/// <summary>
		/// When the FrontendSimulator setting is "on", FFT headers skip the ConFFTDIV check.
		/// </summary>
		internal string simulator;

		/// <summary>
		/// Create an object of type Splitter.
		/// </summary>
		public SplitterFFT()
			: base()
		{
			// Read once at construction, so a change to the setting needs a new instance.
			simulator = System.Configuration.ConfigurationManager.AppSettings["FrontendSimulator"];
			readState = ReadState.ReadDSPHeader;

			// Busy-buffer thresholds used by the base class.
			this.BusyBufferLimit = 11.91f;
			this.BusyBufferLimitWarning = 17.86f;
		}

		/// <summary>
		/// Suppresses finalization before releasing resources, so the finalizer will not call
		/// Dispose(false) afterward.
		/// </summary>
		public override void Dispose()
		{
			GC.SuppressFinalize(this);

			// Dispose of the contained interfaces properly...
			Dispose(true);
		}

		/// <summary>
		/// Consumes length words of buffer as (id, value) pairs, advancing n by 2. The state is not
		/// reset on entry, so parsing resumes where the previous call stopped. The delegates for
		/// trigger number, spectrum number and rpm are invoked without a null check, so they need
		/// subscribers before FFT data arrives.
		/// </summary>
		protected override void NewMeasurementData(ref Int32 length, ref Boolean failed)
		{
			Int16 i = 0;
			Int16 j = 0;
			Int32 k = 0;
			MeasIds id = (MeasIds)0;
			String k1;
			Single d;

			for (Int32 n = 0; n < length; n = n + 2)
			{
				switch (readState)
				{
					case ReadState.ReadDSPHeader:
						i = buffer[n];
						j = buffer[n + 1];
						// The id is the low 7 bits; the sign bit is dropped.
						id = (MeasIds)(i & 0x7F); // 1 sign bit + 7 bit Id
						bool skip;

						skip = false;
						if (id == MeasIds.FFTHeader)
						{
							// Outside simulation, the FFT header must be checked against the
							// ConFFTDIV mask from the setup interface.
							if (simulator == null || simulator != "on")
							{
								FFTHeaderValue = buffer[n + 1] << 8;
								k = i;
								FFTHeaderValue |= k;

								setupInterface.GetDspCon("ConFFTDIV", out isValid);

								// When every bit of the ConFFTDIV mask is present in the header
								// word, n = length drops the rest of this buffer. The header is
								// also not passed on, and the state stays at ReadDSPHeader.
								if ((isValid & FFTHeaderValue) == isValid)
								{
									n = length;
									skip = true;
								}
							}
							if (skip == false)
								readState = ReadState.ReadDSPLength;
						}
						else
						{
							// Any other first word starts a pair-by-pair block; this stays in
							// ReadFromDSP until a Footer resets the state.
							HeaderValue = buffer[n + 1] << 8;
							k = i;
							HeaderValue |= k;
							readState = ReadState.ReadFromDSP;
						}
						// Both FFT and ordinary headers are also dispatched, so the FFT header
						// event and the Header timer flags are raised here.
						if (skip == false)
							UpdateMeasurementValues(j, i);
						break;

					case ReadState.ReadDSPLength:
						// Little-endian length: high word << 8 | low word. For example, high 4 and
						// low 5 give 1029.
						lengthOfChunk = buffer[n + 1] << 8;
						k = buffer[n];
						lengthOfChunk |= k;
						readState = ReadState.ReadDSPTime;
						break;

					case ReadState.ReadDSPTime:
						readState = ReadState.ReadDSPBlockNumber;
						// Each header field after the length lowers lengthOfChunk by one: time,
						// block, spectrum count, overloaded count and rpm. A length of 1029 thus
						// leaves 1024 spectrum values.
						lengthOfChunk -= 1;
						break;

					case ReadState.ReadDSPBlockNumber:
						blockNumber = buffer[n + 1] << 8;
						k = buffer[n];
						blockNumber |= k;
						// The block number is reported as the trigger number.
						triggerNoData(blockNumber);
						readState = ReadState.ReadDSPSpectrumNumber;
						lengthOfChunk -= 1;
						break;

					case ReadState.ReadDSPSpectrumNumber:
						numberOfSpectres = buffer[n + 1] << 8;
						k = buffer[n];
						numberOfSpectres |= k;
						spectrumNoData(numberOfSpectres);
						readState = ReadState.ReadDSPOverloadedSpectres;
						lengthOfChunk -= 1;
						break;

					case ReadState.ReadDSPOverloadedSpectres:
						numberOfOverloadedSpectres = buffer[n + 1] << 8;
						k = buffer[n];
						numberOfOverloadedSpectres |= k;
						readState = ReadState.ReadDSPLRPM;
						// This count is overwritten with 0 once the rpm word is read, before any
						// spectrum value is counted.
						count = 4;
						lengthOfChunk -= 1;
						break;

					case ReadState.ReadDSPLRPM:
						// The integer part comes from the second word, and the decimal digits of
						// the first word become the fraction. For example, 1200 and 25 give
						// 1200.25, and -5 and 25 give -5.25.
						latchedrpm = 1f * buffer[n + 1];
						k = buffer[n];
						k1 = Convert.ToString(k);
						k1 = "0." + k1;
						d = Single.Parse(k1, CultureInfo.InvariantCulture);
						if (latchedrpm < 0f)
						{
							latchedrpm -= d;
						}
						else
						{
							latchedrpm += d;
						}
						lRpmData(latchedrpm);
						// Resets the collection counters so the spectrum starts at index 0.
						readState = ReadState.ReadRAWDSPData;
						count = 0;
						bufferCount = 0;
						lengthOfChunk -= 1;
						break;

					// Pairs inside an ordinary block go straight to the id dispatcher.
					case ReadState.ReadFromDSP:
						i = buffer[n];
						j = buffer[n + 1];
						id = (MeasIds)(i & 0x7F); // 1 sign bit + 7 bit Id
						UpdateMeasurementValues(j, i);
						break;

					case ReadState.ReadRAWDSPData:
						// With no spectrum length left, the pair is ignored and the state stays
						// put.
						if (lengthOfChunk <= 0)
							break;
						Int32 p = n;
						// Inner loop consumes spectrum words in bulk instead of one per outer
						// step.
						for (; p < length; p = p + 2)
						{
							// Only the second word of each pair is stored as a spectrum value.
							allFFTSpectrum[bufferCount] = buffer[p + 1];
							bufferCount++;
							count++;
							if (count >= lengthOfChunk)
							{
								// Block complete: it is delivered, the counters reset, parsing
								// returns to header reading, and the FFT footer handlers run.
								allFFTSpectrumData(allFFTSpectrum, lengthOfChunk);
								count = 0;
								bufferCount = 0;
								readState = ReadState.ReadDSPHeader;
								lengthOfChunk = 0;


								if (this.onTimerFFTFooterEventHandlers != null)
								{
									for (int handlerCount = this.onTimerFFTFooterEventHandlers.Length, index = 0; index < handlerCount; index++)
									{
										((FooterHandler)this.onTimerFFTFooterEventHandlers[index])(this.dspMode);
									}
								}
								break;

							}
						}
						// After a completed block, the outer n += 2 moves past the last consumed
						// pair. If the buffer ran out first, n equals length and the partial
						// spectrum carries over to the next call.
						n = p;
						break;

				}
			}
		}

		/// <summary>
		/// Dispatches one (id, value) pair to the matching delegate or event list, and maintains
		/// the timer, trigger and overload state that spans a block from header to footer.
		/// </summary>
		private void UpdateMeasurementValues(Int16 dB100Value, Int16 id)
		{
			try
			{
				MeasIds i = (MeasIds)(id & 0x7F); // 1 sign bit + 7 bit Id
				bool f;

				// The pair right after a Header is used only to raise the header events and is not
				// dispatched by id.
				if (timerHeader)
				{
					timerHeader = false;
					if (timer2)
					{
						if (this.onTimer2HeaderEventHandlers != null)
						{
							for (int handlerCount = this.onTimer2HeaderEventHandlers.Length, index = 0; index < handlerCount; index++)
							{
								((HeaderHandler)this.onTimer2HeaderEventHandlers[index])(this.dspMode);
							}
						}
					}
					if (timer3)
					{
						// dspTime advances by one interval per timer3 header; the first one after
						// start or stop sets it to one interval.
						if (firstTimeDspTime)
						{
							firstTimeDspTime = false;
							this.dspTime = this.dspTimeInterval;
						}
						else
						{
							this.dspTime += this.dspTimeInterval;
						}

						if (this.onTimer3HeaderEventHandlers != null)
						{

							for (int handlerCount = this.onTimer3HeaderEventHandlers.Length, index = 0; index < handlerCount; index++)
							{
								((HeaderHandler)this.onTimer3HeaderEventHandlers[index])(this.dspMode);

							}

						}
					}


				}
				else
				{
					switch (i)
					{
						case MeasIds.Overload_L1:
							overloadData(dB100Value);
							break;
						// Order matters: latching under timer2 happens before reporting under
						// timer3, so a block with both bits reports this word's overload too.
						case MeasIds.ShortOverload_L1:
							f = false;

							if (dB100Value > shortOverloadMinValue)
								f = true;
							if (timer2)
							{
								if (f)
								{
									shortOverload1s = shortOverload1s | f;
								}
							}
							if (timer3)
							{
								timer3OverloadData(shortOverload1s);
								shortOverload1s = false;
							}

							break;
						case MeasIds.IRpm:
							iRpmData(dB100Value);
							break;

						case MeasIds.Leq_R1:
							leqData(FreqWeightR1, dB100Value);
							break;

						case MeasIds.Peak_R1:
							lpkData(PeakFreqWeightR, dB100Value);
							break;

						case MeasIds.Min_F_R1:
							lMinData(FreqWeightR1,
								TimeWeight.Fast,
								dB100Value);
							break;

						case MeasIds.Max_F_R1:
							lMaxData(FreqWeightR1,
								TimeWeight.Fast,
								dB100Value);
							break;

						case MeasIds.Lim_R1:
							lImData(FreqWeightR1, dB100Value);
							break;

						case MeasIds.Max_F_R2:
							lMaxData(FreqWeightR2,
								TimeWeight.Fast,
								dB100Value);
							break;

						case MeasIds.Min_F_R2:
							lMinData(FreqWeightR2,
								TimeWeight.Fast,
								dB100Value);
							break;

						// Instantaneous levels are forwarded only in timer2 blocks.
						case MeasIds.Inst_F_R1:
							if (timer2)
							{
								lInstData(FreqWeightR1,
									TimeWeight.Fast,
									dB100Value);
							}
							break;

						case MeasIds.Inst_F_R2:
							if (timer2)
							{
								lInstData(FreqWeightR2,
									TimeWeight.Fast,
									dB100Value);
							}
							break;

						case MeasIds.ShortLeq_R1:
							leq100msData(FreqWeightR1, dB100Value);
							break;

						case MeasIds.ShortLeq_R2:
							leq100msData(FreqWeightR2, dB100Value);
							break;

						// Header value: bit 0x4000 selects timer2, bit 0x8000 selects timer3, and
						// the low two bits give dspMode.
						case MeasIds.Header:

							timerHeader = true;
							timer2 = false;
							timer3 = false;

							headerTimerMask = (UInt16)(headerTimerMask | ((UInt16)dB100Value & timerBits));
							dspMode = (Byte)((UInt16)dB100Value & 3);
							if (((UInt16)dB100Value & timer2Bit) == timer2Bit)
							{
								timer2 = true;
							}
							if (((UInt16)dB100Value & timer3Bit) == timer3Bit)
							{
								timer3 = true;
							}
							// External and internal trigger flags are derived from the whole
							// header word, and only timer2 blocks latch them.
							trigger_flag = this.ConHeFoTaFlaTac;
							if ((trigger_flag & HeaderValue) == trigger_flag)
							{
								externalTriggerFlag = true;
							}
							else
							{
								externalTriggerFlag = false;
							}
							if (timer2)
							{
								extrig_header_flag = extrig_header_flag | externalTriggerFlag;
							}

							trigger_flag = this.ConHeFoTaFlaSig;
							if ((trigger_flag & HeaderValue) == trigger_flag)
							{
								internalTriggerFlag = true;
							}
							else
							{
								internalTriggerFlag = false;
							}
							if (timer2)
							{
								intrig_header_flag = intrig_header_flag | internalTriggerFlag;
							}
							trigger_flag = this.ConHeFoTaTrg;
							if ((trigger_flag & HeaderValue) == trigger_flag)
							{
								trigger_flag &= trigger_flag;
							}
							break;

						// FFT header: records the timer bits and dspMode, then notifies the FFT
						// header handlers.
						case MeasIds.FFTHeader:
							headerTimerMask = (UInt16)(headerTimerMask | ((UInt16)dB100Value & timerBits));
							dspMode = (Byte)((UInt16)dB100Value & 3);
							if (((UInt16)dB100Value & timerFFTBit) != timerFFTBit &&
								((UInt16)dB100Value & timerFFTBit) != 0)
								break;
							if (this.onTimerFFTHeaderEventHandlers != null)
							{
								for (int handlerCount = this.onTimerFFTHeaderEventHandlers.Length, index = 0; index < handlerCount; index++)
								{
									((HeaderHandler)this.onTimerFFTHeaderEventHandlers[index])(this.dspMode);
								}
							}
							break;

						// Footer: resolves the trigger latches, raises the footer events, handles
						// a stop, and returns to header parsing.
						case MeasIds.Footer:
							trigger_flag = this.ConHeFoTaFlaTac;
							if ((trigger_flag & HeaderValue) == trigger_flag)
							{
								externalTriggerFlag = true;
							}
							else
							{
								externalTriggerFlag = false;
							}
							if (timer2)
							{
								extrig_footer_flag = extrig_footer_flag | externalTriggerFlag;
								// A trigger in the header or footer reports true and reloads the
								// hold counter. Without one, the counter runs 5 down to 0 silently
								// over five timer2 footers, and false is reported from the sixth
								// onward.
								if (extrig_header_flag || extrig_footer_flag)
								{
									external_flag_timer = 5;
									externalTriggerFlagData(true);
								}
								else
								{
									if (external_flag_timer == 0)
									{
										externalTriggerFlagData(false);
									}
									else
									{
										external_flag_timer--;
									}
								}
								// Latches are cleared per timer2 block, so each block is judged on
								// its own header and footer.
								extrig_header_flag = false;
								extrig_footer_flag = false;
							}

							trigger_flag = this.ConHeFoTaFlaSig;
							if ((trigger_flag & HeaderValue) == trigger_flag)
							{
								internalTriggerFlag = true;
							}
							else
							{
								internalTriggerFlag = false;
							}
							if (timer2)
							{
								intrig_footer_flag = intrig_footer_flag | internalTriggerFlag;

								if (intrig_footer_flag || intrig_header_flag)
								{
									internal_flag_timer = 5;
									internalTriggerFlagData(true);
								}
								else
								{
									if (internal_flag_timer == 0)
									{
										internalTriggerFlagData(false);
									}
									else
									{
										internal_flag_timer--;
									}
								}
								intrig_footer_flag = false;
								intrig_header_flag = false;
							}

							// Footer events use the timer bits of the footer's own value, not
							// those of the header.
							dspMode = (Byte)((UInt16)dB100Value & 3);
							if (((UInt16)dB100Value & timer2Bit) == timer2Bit)
							{
								if (this.onTimer2FooterEventHandlers != null)
								{
									for (int handlerCount = this.onTimer2FooterEventHandlers.Length, index = 0; index < handlerCount; index++)
									{
										((FooterHandler)this.onTimer2FooterEventHandlers[index])(this.dspMode);
									}
								}
							}
							if (((UInt16)dB100Value & timer3Bit) == timer3Bit)
							{
								if (this.onTimer3FooterEventHandlers != null)
								{
									for (int handlerCount = this.onTimer3FooterEventHandlers.Length, index = 0; index < handlerCount; index++)
									{
										((FooterHandler)this.onTimer3FooterEventHandlers[index])(this.dspMode);
									}
								}
							}

							// Stop footer: flushes the sound buffer, runs the stop handlers, and
							// clears dspTime and the timer mask so the next run starts fresh.
							if (((UInt16)dB100Value & timerBits) == stopBit)
							{
								setupInterface.FlushSoundBuffer();
								for (int handlerCount = this.onStopFooterEventHandlers.Length, index = 0; index < handlerCount; index++)
								{
									((FooterHandler)this.onStopFooterEventHandlers[index])(this.dspMode);
								}
								this.dspTime = 0;
								firstTimeDspTime = true;
								headerTimerMask = 0;
							}
							// Forces the parser back to header reading and drops the timer flags
							// set by the header.
							readState = ReadState.ReadDSPHeader;
							timer2 = false;
							timer3 = false;
							break;

						// Spectrum words that arrive as ordinary pairs, one value per pair; they
						// use the same counters and delivery as the raw path.
						case MeasIds.FFT_Spectrum:
							if (lengthOfChunk <= 0)
								break;
							allFFTSpectrum[bufferCount] = dB100Value;
							bufferCount++;
							count++;
							if (count >= lengthOfChunk)
							{
								allFFTSpectrumData(allFFTSpectrum, lengthOfChunk);
								count = 0;
								bufferCount = 0;
								readState = ReadState.ReadDSPHeader;
								lengthOfChunk = 0;


								if (this.onTimerFFTFooterEventHandlers != null)
								{
									for (int handlerCount = this.onTimerFFTFooterEventHandlers.Length, index = 0; index < handlerCount; index++)
									{
										((FooterHandler)this.onTimerFFTFooterEventHandlers[index])(this.dspMode);
									}
								}
							}
							break;

						case MeasIds.Leq_R2:
							leqData(FreqWeightR2, dB100Value);
							break;

						case MeasIds.Lim_R2:
							lImData(FreqWeightR2, dB100Value);
							break;
					}
				}
			}
			catch (Exception e)
			{
				// Logs the id and value, then rethrows so the caller still sees the failure.
				DebugPrint.Trace("ERROR: exception in UpdateMeasurementValues() call, Message = \"" + e.Message + "\"" + "id = " + id + ", dB100Value = " + dB100Value + "Rethrowing...");
				throw e;
			}
		}

		/// <summary>
		/// States of the parser in NewMeasurementData, kept in readState across calls.
		/// </summary>
		private enum ReadState
		{
			ReadFromDSP = 0,
			ReadDSPHeader = 1,
			ReadDSPTimer = 2,
			ReadDSPLength = 3,
			ReadDSPBlockNumber = 4,
			ReadDSPSpectrumNumber = 5,
			ReadDSPOverloadedSpectres = 6,
			BufferDSPData = 7,
			ReadDSPTime = 8,
			ReadDSPLRPM = 9,
			ReadRAWDSPData = 10
		} ;

		/// <summary>
		/// The event accessors below are marked Synchronized, so adding and removing subscribers
		/// lock on this instance; raising them in the parser takes no lock.
		/// </summary>
		public event AllFFTData OnAllFFTSpectrumData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.allFFTSpectrumData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.allFFTSpectrumData -= value; }
		}

		public event DataFreqHandler OnLeq100msData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.leq100msData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.leq100msData -= value; }
		}

		public event DataFreqTimeHandler OnLInstData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lInstData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lInstData -= value; }
		}

		public event DataFreqHandler OnLeqData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.leqData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.leqData -= value; }
		}

		public event DataFreqHandler OnLpkData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lpkData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lpkData -= value; }
		}

		public event DataFreqTimeHandler OnLMaxData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lMaxData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lMaxData -= value; }
		}

		public event DataFreqTimeHandler OnLMinData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lMinData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lMinData -= value; }
		}

		public event DataFreqHandler OnLImData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lImData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lImData -= value; }
		}

		public event BoolHandler OnTimer3Overload
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.timer3OverloadData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.timer3OverloadData -= value; }
		}

		public event DataHandler OnOverloadData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.overloadData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.overloadData -= value; }
		}

		public event LRpmHandler OnLRpmData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.lRpmData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.lRpmData -= value; }
		}

		public event IRpmHandler OnIRpmData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.iRpmData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.iRpmData -= value; }
		}

		public event TriggerFlagHandler OnInternalTriggerFlagData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.internalTriggerFlagData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.internalTriggerFlagData -= value; }
		}
		public event TriggerFlagHandler OnExternalTriggerFlagData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.externalTriggerFlagData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.externalTriggerFlagData -= value; }
		}

		public event SpectrumNoHandler OnspectrumNoData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.spectrumNoData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.spectrumNoData -= value; }
		}

		public event TriggerNoHandler OnTriggerNoData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.triggerNoData += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.triggerNoData -= value; }
		}
		/// <summary>
		/// The finalizer passes false so that only unmanaged cleanup runs in the base class.
		/// </summary>
		~SplitterFFT()
		{
			Dispose(false);
		}

		/// <summary>
		/// Has no resources of its own to release, so it defers entirely to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}

}
