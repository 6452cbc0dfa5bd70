/*
 * Routes measurement values from the frontend into caller-supplied output arrays and keeps a
 * one-element time-remaining value that starts at -1. The class holds a frontend and a splitter
 * reference. Its nested administrators each bind to a frontend, an OutputSelector and a channel,
 * and are driven in a Header, Data, Footer sequence, with BufferOverrun and Reset clearing their
 * state. The base derives a signal count from the selector and maps frequency and time weightings
 * to a slot. Most short-valued writes add the frontend's per-channel dB correction, and empty
 * slots are marked with notMeasured or a type's MinValue.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// FrontendOutputs contain the access methods for all the outputs that are produced by the
	/// 2270 Frontend.
	/// </summary>
	public class FrontendOutputs : IDisposable
	{
		/// <summary>
		/// Equals short.MinValue, so it fits any short slot and cannot collide with a value that is
		/// still in range; the administrators write it into slots that hold no value.
		/// </summary>
		public const short notMeasured = -32768;
		int[] timeRemainingOutput;
		bool disposed = false;
		SplitterBase splitter;
		FrontendBase frontend;
		/// <summary>
		/// True until the first Initialize call, so only the second and later calls reset the time
		/// remaining.
		/// </summary>
		bool initialize = true;

		public FrontendOutputs()
		{
			timeRemainingOutput = new int[1];
			// Goes through the property, so this writes into the array the constructor just
			// created.
			TimeRemainingOutput[0] = -1;
		}

		/// <summary>
		/// The first call only clears the flag and keeps the constructor's -1; every later call
		/// writes -1 to element 0 of whatever array TimeRemainingOutput currently holds.
		/// </summary>
		internal virtual void Initialize()
		{
			if(!initialize)
			{
				TimeRemainingOutput[0] = -1;
				return;
			}
			initialize = false;
		}

		internal virtual FrontendBase Frontend
		{
			set
			{
				frontend = value;
			}
			get
			{
				return frontend;
			}
		}

		internal virtual SplitterBase Splitter
		{
			get
			{
				return splitter;
			}
			set
			{
				splitter = value;
			}
		}


		// #################################################################################################
		// 													STATIC METHODS
		// #################################################################################################

		public static int Signalnumber(FreqWeight freqWeight, TimeWeight timeWeight)
		{
			// Gives three slots per frequency weighting; for example, weight values 2 and 1 give
			// 3*2+1 = 7.
			return 3 * (int)freqWeight + (int) timeWeight;		// Impulse considered therefore not 4
		}

		public static int Signalnumber(FreqWeight freqWeight)
		{
			return (int) freqWeight;
		}

		/// <summary>
		/// Maps a time weighting alone to its own enum value, and rejects Impulse because the
		/// three-slot layout has no slot for it.
		/// </summary>
		public static int Signalnumber(TimeWeight timeWeight)
		{
			if(timeWeight == TimeWeight.Impulse)
			{
				throw new ArgumentOutOfRangeException("timeWeight", "Time weighting Impulse not allowed");
			}
			return (int) timeWeight;
		}


		//***************************************************************************************************
		//						Destructor and Dispose class methods
		//***************************************************************************************************

		// Destructor to clean up the managed and unmanaged resources
		~FrontendOutputs()
		{
			// With disposing false, Dispose(bool) does nothing, so the finalizer has no effect
			// beyond running.
			Dispose(false);
		}

		// The system will call this function or the user calls Dispose directly to cleanup any resources
		public virtual void Dispose()
		{
			// Tell the system that the destruction is done.
			GC.SuppressFinalize(this);
			// Dispose(true) sets the disposed flag once; calling it again finds the flag set and
			// does nothing.
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if ( disposing ) 
			{
				if ( !disposed ) 
				{
					// Dispose any resources
					disposed = true;
				}
			}
		}

		/// <summary>
		/// The setter swaps the whole array, so Initialize needs the replacement to have at least
		/// one element.
		/// </summary>
		public int[] TimeRemainingOutput
		{
			set
			{
				timeRemainingOutput = value;
			}
			get
			{
				return timeRemainingOutput;
			}
		}

		/// <summary>
		/// Holds what every administrator shares: the frontend used for corrections and thresholds,
		/// the selector, the slot count derived from it, and the channel passed back to the
		/// frontend.
		/// </summary>
		internal class DataAdministratorBase
		{
			protected int noOfSignals;
			protected FrontendBase frontend;
			protected OutputSelector bufferIndex;
			protected bool bufferAvailable;
			protected TChannels Ch;

			public DataAdministratorBase(FrontendBase frontend, OutputSelector bufferIndex, TChannels Ch)
			{
				this.frontend = frontend;
				this.bufferIndex = bufferIndex;
				// NoSignals reads only its argument, so it may run before Ch is assigned.
				noOfSignals = this.NoSignals(bufferIndex); 
				this.Ch = Ch;
				bufferAvailable = false;
			}

			protected int Signalnumber(FreqWeight freqWeight)
			{
				return (int) freqWeight;
			}

			/// <summary>
			/// Picks a slot in four cases: no weightings gives slot 0; only a time weighting gives
			/// its value, and Impulse throws; only a frequency weighting gives its value; both give
			/// 3*freq + time.
			/// </summary>
			protected int GetSignal(FreqWeight freqWeight, TimeWeight timeWeight)
			{
				int signal;
				if(freqWeight == FreqWeight.NoFreqWeight)
				{
					if(timeWeight == TimeWeight.NoTimeWeight)
					{
						signal = 0;
					}
					else
					{
						signal = FrontendOutputs.Signalnumber(timeWeight);
					}
				}
				else if(timeWeight == TimeWeight.NoTimeWeight)
				{
					signal = FrontendOutputs.Signalnumber(freqWeight);
				}
				else
				{
					signal = FrontendOutputs.Signalnumber(freqWeight, timeWeight);
				}
				return signal;
			}

			/// <summary>
			/// A selector not listed returns 0, and then the Header and overrun loops of the
			/// subclasses clear nothing.
			/// </summary>
			private int NoSignals(OutputSelector bufferIndex)
			{
				switch(bufferIndex)
				{
					case OutputSelector.LInst:
					case OutputSelector.LMax:
					case OutputSelector.LMin:
					case OutputSelector.Underrange:
						return 12;
					case OutputSelector.Lpk:
					case OutputSelector.LIm:
					case OutputSelector.Leq:
						return 4;
					case OutputSelector.OverloadPercentage:
					case OutputSelector.Leq100ms:
					case OutputSelector.Overload:
					case OutputSelector.OverloadCPB:
						return 1;
					case OutputSelector.LInstCPB:
					case OutputSelector.LMaxCPB:
					case OutputSelector.LMinCPB:
						return 2;
					case OutputSelector.LeqCPB:
					case OutputSelector.LInst10ms:
						return 1;
					case OutputSelector.RPM:
					case OutputSelector.TriggerNo:
					case OutputSelector.SpectrumNo:
					case OutputSelector.PressureInst:
					case OutputSelector.PressureLeq:
					case OutputSelector.PressureInstSign:
					case OutputSelector.PressureLeqSign:
					case OutputSelector.IntensityInst:
					case OutputSelector.IntensityLeq:
					case OutputSelector.IntensityInstSign:
					case OutputSelector.IntensityLeqSign:
						return 1;
					default:
						return 0;						
				}
			}

			public virtual void Reset()
			{
			}
		}

		/// <summary>
		/// Writes one short per signal into a flat array indexed by GetSignal; Header and
		/// BufferOverrun mark the first noOfSignals slots as notMeasured.
		/// </summary>
		internal class DataAdministrator : DataAdministratorBase
		{
			short[] buf;

			public DataAdministrator(FrontendBase frontend, OutputSelector bufferIndex, short[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
			}

			public void Header(short DSPState)
			{
				for(int i = 0; i < noOfSignals; i++)
				{
					buf[i] = notMeasured;
				}
			}

			public void Data(FreqWeight freqWeight, TimeWeight timeWeight, short dB100Value)
			{
				int signal = GetSignal(freqWeight, timeWeight);
				// The sum is computed as int and cast to short, so a result outside the short
				// range wraps around.
				buf[signal] = (short)(dB100Value +
					frontend.GetDBCorrection(Ch));
			}

			public void Data(short dB100Value)
			{
				buf[0] = (short)(dB100Value + frontend.GetDBCorrection(Ch));
			}

			public void OverloadData(short dB100Value)
			{
				// Unlike Data, stores the value as given, with no dB correction.
				buf[0] = dB100Value;
			}

			public void Data(FreqWeight freqWeight, short dB100Value)
			{
				this.Data(freqWeight, TimeWeight.NoTimeWeight, dB100Value);
			}

			public void BufferOverrun()
			{
				for(int i = 0; i < noOfSignals; i++)
				{
					buf[i] = notMeasured;
				}
			}

			public override void Reset()
			{
				this.BufferOverrun();
			}
		}

		/// <summary>
		/// Fills the buffer with successive blocks of four slots; count is the start of the current
		/// block.
		/// </summary>
		internal class DataAdministratorBuffer : DataAdministratorBase
		{
			int count;
			short[] buf;

			public DataAdministratorBuffer(FrontendBase frontend, OutputSelector bufferIndex, short[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
				count = 0;
			}

			/// <summary>
			/// Clears and rewinds only when the previous blocks have exactly filled buf. With
			/// length 8: header at 0 keeps data, footer moves to 4, header at 4 keeps data, footer
			/// moves to 8, header at 8 clears and rewinds to 0.
			/// </summary>
			public void Header(short DSPState)
			{
				int i;
				int bufLength = buf.Length;
				if(count == bufLength)
				{
					for(i = 0; i < bufLength; i++)
					{
						buf[i] = notMeasured;
					}
					count = 0;
				}
			}

			public void Data(FreqWeight freqWeight, short dB100Value)
			{
				int signal = GetSignal(freqWeight, TimeWeight.NoTimeWeight);
				// The frequency weighting's value is the offset inside the current block, so it
				// has to stay below 4 to land inside that block.
				int index = count + signal;
				buf[index] = (short)(dB100Value + frontend.GetDBCorrection(Ch));
			}

			public void Footer(short dspState)
			{
				// Always advances by four. Header only clears on an exact match with buf.Length,
				// so that length has to be a multiple of 4.
				count += 4;
			}

			public void BufferOverrun()
			{
				int i;
				int bufLength = buf.Length;
				if(count == bufLength)
				{
					for(i = 0; i < bufLength; i++)
					{
						buf[i] = notMeasured;
					}
					count = 0;
				}
			}

			public override void Reset()
			{
				// Forcing count to the length makes BufferOverrun clear and rewind
				// unconditionally.
				count = buf.Length;
				this.BufferOverrun();
			}
		}

		/// <summary>
		/// Keeps boolean overload flags: Header clears noOfSignals flags and Overload sets only the
		/// first.
		/// </summary>
		internal class DataAdministratorOverload : DataAdministratorBase
		{
			bool[] buf;

			public DataAdministratorOverload(FrontendBase frontend, OutputSelector bufferIndex, bool[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
			}

			public void Header(short DSPState)
			{
				for(int i = 0; i < noOfSignals; i++)
				{
					buf[i] = false;
				}
			}

			public void Overload(bool overload)
			{
				buf[0] = overload;
			}

			public void BufferOverrun()
			{
				for(int i = 0; i < noOfSignals; i++)
				{
					buf[i] = false;
				}
			}

			public override void Reset()
			{
				this.BufferOverrun();
			}
		}

		/// <summary>
		/// Each constructor sets only one of the two buffers and leaves the other null, so only the
		/// RPM overload that matches the constructor's array type may be called.
		/// </summary>
		internal class DataAdministratorRPM : DataAdministratorBase
		{
			// This old buffer is still here for backward compatibility with
			// old type Fast Mode
			short [] buf;
			double [] double_buf;

			public DataAdministratorRPM(FrontendBase frontend, OutputSelector bufferIndex, short[] buf, TChannels Ch)
				: base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
				// short.MinValue is the same value as notMeasured, which matches what
				// BufferOverrun writes.
				this.buf[0] = notMeasured;
			}

			public DataAdministratorRPM(FrontendBase frontend, OutputSelector bufferIndex, double[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.double_buf = buf;
				this.double_buf[0] = double.MinValue;
			}

			/// <summary>
			/// Nothing is cleared here, so the last RPM value stays until the next RPM call or
			/// overrun.
			/// </summary>
			public void Header(short DSPState)
			{
			}

			public void RPM(short rpm)
			{
				buf[0] = rpm;
			}

			public void RPM(double rpm)
			{
				double_buf[0] = rpm;
			}

			public void BufferOverrun()
			{
				// The null checks are needed because only one of the two buffers was set.
				if (buf != null) {
					for(int i = 0; i < noOfSignals; i++)
					{
						buf[i] = short.MinValue;
					}
				}
				if (double_buf != null) {
					for(int i = 0; i < noOfSignals; i++)
					{
						double_buf[i] = double.MinValue;
					}
				}
			}

			public override void Reset()
			{
				this.BufferOverrun();
			}
		}

		/// <summary>
		/// Like the RPM administrator, each constructor sets only one buffer, so Data must match
		/// that array type. There is no Reset override, so the base's empty Reset applies.
		/// </summary>
		internal class DataAdministratorTrigger : DataAdministratorBase
		{
			int [] int_buf;
			long [] long_buf;

			public DataAdministratorTrigger(FrontendBase frontend, OutputSelector bufferIndex, int[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.int_buf = buf;
			}

			public DataAdministratorTrigger(FrontendBase frontend, OutputSelector bufferIndex, long[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.long_buf = buf;
			}

			public void Header(short DSPState)
			{
				// Marks each slot with the MinValue of the buffer's own element type.
				for(int i = 0; i < noOfSignals; i++)
				{
					if (int_buf != null) {
						int_buf[i] = Int32.MinValue;
					}
					if (long_buf != null) {
						long_buf[i] = Int64.MinValue;
					}
				}
			}

			public void Data(int rpm)
			{
				int_buf[0] = rpm;
			}

			public void Data(long rpm)
			{
				long_buf[0] = rpm;
			}
		}

		/// <summary>
		/// Gathers a spectrum per signal into tempCPB during a block, then Footer copies it into
		/// buf in reversed band order. bandIndex holds one write cursor for each of up to three
		/// signals.
		/// </summary>
		internal class CPBDataAdministrator : DataAdministratorBase
		{
			int noOfSpectralValues;
			protected int[] bandIndex;
			protected short[,] tempCPB;
			short[,] buf;

			public CPBDataAdministrator(FrontendBase frontend, int noOfSpectralValues, OutputSelector bufferIndex, short[,] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.noOfSpectralValues = noOfSpectralValues;
				this.buf = buf;
				bandIndex = new int[3];
				// tempCPB keeps its constructor size, so counts passed to BandsChanged later must
				// not exceed it.
				tempCPB = new short[noOfSignals, noOfSpectralValues];
				InitBandIndexs();
			}

			private void InitBandIndexs()
			{
				for (int i = 0; i < bandIndex.GetLength(0); i++) {
					bandIndex[i] = 0;
				}
			}

			/// <summary>
			/// Only noOfBands is used here; the other arguments are ignored.
			/// </summary>
			public void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase)
			{
				noOfSpectralValues = noOfBands;
			}

			public void Header(short DSPState)
			{
				InitBandIndexs();
				for (int i = 0; i < noOfSignals; i++) {
					for(int j = 0; j < noOfSpectralValues; j++) {
						tempCPB[i, j] = FrontendOutputs.notMeasured;
					}
				}
			}

			public void Data(FreqWeight freqWeight, TimeWeight timeWeight, short dB100Value)
			{
				// The frequency weighting is ignored and the row comes from the time weighting
				// alone. Each call advances that row's cursor, so bands have to arrive in order.
				int signal = GetSignal(FreqWeight.NoFreqWeight, timeWeight);
				tempCPB[signal, bandIndex[signal]++] = (short)(dB100Value +
					frontend.GetDBCorrection(Ch));
			}

			public void Data(FreqWeight freqWeight, short dB100Value)
			{
				this.Data(freqWeight, TimeWeight.NoTimeWeight, dB100Value);
			}

			/// <summary>
			/// Only rewinds the cursors; values already in tempCPB remain until the next Header.
			/// </summary>
			public void BufferOverrun()
			{
				InitBandIndexs();
			}

			public override void Reset()
			{
				this.BufferOverrun();
			}

			public void Footer(short DspState)
			{
				for (int i = 0; i < this.noOfSignals; i++) {
					for (int j = 0; j < this.noOfSpectralValues; j++) {
						// Reverses the band order: with 3 values, buf[i,0] = tempCPB[i,2] and
						// buf[i,2] = tempCPB[i,0].
						buf[i, j] =	tempCPB[i, this.noOfSpectralValues-1 - j];
					}
				}
			}
		}

		/// <summary>
		/// Like CPBDataAdministrator, but the number of bands received per block
		/// (noOfBandsToReceive) can differ from the number copied out (noOfSpectralValues).
		/// </summary>
		internal class CPBNarrowDataAdministrator : DataAdministratorBase
		{
			int noOfSpectralValues, noOfBandsToReceive;
			protected int[] bandIndex;
			protected short[,] tempCPB;
			short[,] buf;

			public CPBNarrowDataAdministrator(FrontendBase frontend, int noOfSpectralValues, OutputSelector bufferIndex, short[,] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.noOfSpectralValues = noOfSpectralValues;
				this.buf = buf;
				bandIndex = new int[3];
				tempCPB = new short[noOfSignals, noOfSpectralValues];
				noOfBandsToReceive = noOfSpectralValues;
				InitBandIndexs();
			}

			private void InitBandIndexs()
			{
				for (int i = 0; i < bandIndex.GetLength(0); i++) {
					bandIndex[i] = 0;
				}
			}

			public void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase, int noOfBandsToReceive)
			{
				noOfSpectralValues = noOfBands;
				this.noOfBandsToReceive = noOfBandsToReceive;
			}

			public void Header(short DSPState)
			{
				InitBandIndexs();
				for (int i = 0; i < noOfSignals; i++) {
					// Clears as many columns as are expected to arrive, not only the ones copied
					// out.
					for(int j = 0; j < noOfBandsToReceive; j++) {
						tempCPB[i, j] = FrontendOutputs.notMeasured;
					}
				}
			}

			/// <summary>
			/// Virtual so the intensity variant can add its own correction.
			/// </summary>
			public virtual void Data(FreqWeight freqWeight, TimeWeight timeWeight, short dB100Value)
			{
				int signal = GetSignal(FreqWeight.NoFreqWeight, timeWeight);
				tempCPB[signal, bandIndex[signal]++] = (short)(dB100Value +
					frontend.GetDBCorrection(Ch));
			}

			public void Data(FreqWeight freqWeight, short dB100Value)
			{
				this.Data(freqWeight, TimeWeight.NoTimeWeight, dB100Value);
			}

			public void BufferOverrun()
			{
				InitBandIndexs();
			}

			public void Footer(short DspState)
			{
				for (int i = 0; i < this.noOfSignals; i++) {
					for (int j = 0; j < this.noOfSpectralValues; j++) {
						// Copies the last bands received, reversed. With 5 received and 3 copied,
						// buf[i,0..2] gets tempCPB[i,4], [i,3] and [i,2], and columns 0 and 1 are
						// dropped.
						buf[i, j] =	tempCPB[i, this.noOfBandsToReceive-1 - j];
					}
				}
			}
		}

		internal class CPBNarrowIntensityDataAdministrator : CPBNarrowDataAdministrator
		{
			public CPBNarrowIntensityDataAdministrator(FrontendBase frontend, 
				int noOfSpectralValues, OutputSelector bufferIndex, short[,] buf, 
				TChannels Ch) :	base(frontend, noOfSpectralValues, bufferIndex, buf, Ch)
			{
			}

			public override void Data(FreqWeight freqWeight, TimeWeight timeWeight, short dB100Value)
			{
				int signal = GetSignal(FreqWeight.NoFreqWeight, timeWeight);
				// The cast requires the frontend to be a FrontendSI, otherwise it throws
				// InvalidCastException. Both corrections are added before the cast to short.
				tempCPB[signal, bandIndex[signal]++] = (short)(dB100Value +
					frontend.GetDBCorrection(Ch) +
					((FrontendSI)frontend).IntensitydBCorrection);
			}
		}

		/// <summary>
		/// Follows the narrow flow with boolean values, where false marks a band that was not
		/// received.
		/// </summary>
		internal class CPBBoolNarrowDataAdministrator : DataAdministratorBase
		{
			int noOfSpectralValues, noOfBandsToReceive;
			int[] bandIndex;
			bool[,] tempCPB;
			bool[,] buf;

			public CPBBoolNarrowDataAdministrator(FrontendBase frontend, int noOfSpectralValues, OutputSelector bufferIndex, bool[,] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.noOfSpectralValues = noOfSpectralValues;
				this.buf = buf;
				bandIndex = new int[3];
				tempCPB = new bool[noOfSignals, noOfSpectralValues];
				noOfBandsToReceive = noOfSpectralValues;
				this.InitBandIndexs();
			}

			private void InitBandIndexs()
			{
				for (int i = 0; i < bandIndex.GetLength(0); i++) {
					bandIndex[i] = 0;
				}
			}

			public void BandsChanged(int firstBandIndex, int noOfBands, int bandwidth, int octaveBase, int noOfBandsToReceive)
			{
				noOfSpectralValues = noOfBands;
				this.noOfBandsToReceive = noOfBandsToReceive;
			}

			public void Header(short DSPState)
			{
				this.InitBandIndexs();
				for (int i = 0; i < noOfSignals; i++) {
					for(int j = 0; j < noOfBandsToReceive; j++) {
						tempCPB[i, j] = false;
					}
				}
			}

			public void Data(FreqWeight freqWeight, TimeWeight timeWeight, bool value)
			{
				int signal = GetSignal(FreqWeight.NoFreqWeight, timeWeight);
				tempCPB[signal, bandIndex[signal]++] = value;
			}

			public void Data(FreqWeight freqWeight, bool value)
			{
				this.Data(freqWeight, TimeWeight.NoTimeWeight, value);
			}

			public void BufferOverrun()
			{
				this.InitBandIndexs();
			}

			public void Footer(short DspState)
			{
				for (int i = 0; i < this.noOfSignals; i++) {
					for (int j = 0; j < this.noOfSpectralValues; j++) {
						buf[i, j] =	tempCPB[i, this.noOfBandsToReceive-1 - j];
					}
				}
			}
		}		
		
		//*************************************************************
		// DataAdministrator 10ms
		//*************************************************************
		internal class DataAdministrator10ms : DataAdministratorBase
		{
			/// <summary>
			/// Row 0 collects values whose time weighting has value 0 and row 1 collects Slow
			/// values; each row has its own cursor in count10ms.
			/// </summary>
			short [,] buf;
			bool headerAvailable;

			int [] count10ms;
			
			public DataAdministrator10ms(FrontendBase frontend, OutputSelector bufferIndex, 
				short[,] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
				this.headerAvailable = false;
				this.count10ms = new int[2];
				this.ResetData();
			}

			private void ResetData()
			{
				// Only rows 0 and 1 are cleared, so buf needs at least two rows.
				int len = this.buf.GetLength(1);
				this.count10ms[0] = 0;
				this.count10ms[1] = 0;

				for (int i = 0; i < len; i++)
				{
					this.buf[0,i] = FrontendOutputs.notMeasured;
					this.buf[1,i] = FrontendOutputs.notMeasured;
				}
			}

			public void Header(short DspState)
			{
				this.headerAvailable = true;
			}

			public void Data10ms(FreqWeight freqWeight, 
				TimeWeight timeWeight, short dB100Value)
			{

				// The cursor advances for every frequency weighting with this time weighting, but
				// a value is stored only for weighting 0 or B. If a stored and an unstored
				// weighting alternate, columns 0, 2 and 4 are written and the others keep
				// notMeasured.
				if (timeWeight == 0) {
					if (freqWeight == 0 ||
						freqWeight == FreqWeight.B) {
						buf[0, count10ms[0]] = (short)(dB100Value + 
							frontend.GetDBCorrection(Ch));
					}
					this.count10ms[0]++;
				}
				else if (timeWeight == TimeWeight.Slow) {
					if (freqWeight == 0 ||
						freqWeight == FreqWeight.B) {
						buf[1, count10ms[1]] = (short)(dB100Value + 
							frontend.GetDBCorrection(Ch));
					}
					this.count10ms[1]++;
				}
			}

			public void Footer10ms(short DspState)
			{
				// Clears the buffer and cursors only when a Header has come in since the last
				// clear; a footer without a header leaves the data in place.
				if(this.headerAvailable) 
				{
					this.headerAvailable = false;
					this.ResetData();
				}
			}

			/// <summary>
			/// Clears without checking for a header and drops any pending one.
			/// </summary>
			public void BufferOverrun() 
			{
				this.headerAvailable = false;
				this.ResetData();
			}

			public override void Reset()
			{
				this.BufferOverrun();
			}
		}

		//*************************************************************
		// DataAdministrator FFT data
		//*************************************************************
		internal class FFTDataAdministrator : DataAdministratorBase
		{
			/// <summary>
			/// Data fills tempFFT from count, which Header resets to 0, and AllFFTData writes buf
			/// directly. Neither path applies a dB correction.
			/// </summary>
			short [] tempFFT;
			short [] buf;
			short count;
			
			public FFTDataAdministrator(FrontendBase frontend, OutputSelector bufferIndex, 
				short[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
				// A fixed capacity of 6401 values, so more Data calls than that between Headers
				// throw IndexOutOfRangeException.
				this.tempFFT = new short[6401];
			}

			public void Header(short DSPState)
			{
				this.count = 0;
			}

			public void Data(short dB100Value)
			{
				this.tempFFT[count++] = dB100Value;
			}

			public void AllFFTData(short[] dB100Array, int lengthOfChunk)	
			{
				// lengthOfChunk must not exceed the length of either dB100Array or buf.
				for (int i = 0; i<lengthOfChunk; i++) {
					buf[i] = dB100Array[i];
				}
			}

			public void Footer(short DSPState)
			{
			}
		}
		
		internal class DataAdministratorTriggerFlags : DataAdministratorBase
		{
			bool [] _buf;
			
			public DataAdministratorTriggerFlags(FrontendBase frontend, OutputSelector bufferIndex, 
				bool[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this._buf = buf;
			}

			/// <summary>
			/// Nothing is cleared here, so the flag keeps the last value it was given.
			/// </summary>
			public void Header(short DSPState)
			{
			}

			public void Data(bool triggerFlag)
			{
				this._buf[0] = triggerFlag;
			}
		}

		/// <summary>
		/// Acts as a latch: Header or BufferOverrun clears the flag, and any qualifying value below
		/// the frontend's threshold for this channel and weighting sets it until the next clear.
		/// </summary>
		internal class DataAdministratorUnderRange : DataAdministratorBase
		{
			bool[] buf;
			
			public DataAdministratorUnderRange(FrontendBase frontend, OutputSelector bufferIndex, 
				bool[] buf, TChannels Ch) : base(frontend, bufferIndex, Ch)
			{
				this.buf = buf;
			}

			public void Header(short DSPState)
			{
				this.buf[0] = false;
			}

			public void Data(FreqWeight freqWeight, TimeWeight timeWeight, short dB100Value)
			{
				// Only time weighting value 0, NoTimeWeight and Slow are tested. The raw value is
				// compared before any dB correction.
				if (timeWeight == 0 ||
					timeWeight == TimeWeight.NoTimeWeight ||
					timeWeight == TimeWeight.Slow) {
					if (dB100Value < frontend.GetUnderrange(Ch, freqWeight)) {
						buf[0] = true;
					}
				}
			}

			public void Data(short dB100Value)
			{
				// Uses the threshold for NoFreqWeight because this overload carries no weighting.
				if (dB100Value < frontend.GetUnderrange(Ch, FreqWeight.NoFreqWeight)) {
					buf[0] = true;
				}
			}

			public void Data(FreqWeight freqWeight, short dB100Value)
			{
				this.Data(freqWeight, TimeWeight.NoTimeWeight, dB100Value);
			}

			public void BufferOverrun()
			{
				this.buf[0] = false;
			}

			public override void Reset()
			{
				this.BufferOverrun();
			}
		}
	}
}
