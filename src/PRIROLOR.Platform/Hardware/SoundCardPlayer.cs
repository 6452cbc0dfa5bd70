/*
 * Wraps the sound card as dataflow function blocks for playback and recording. For playback,
 * SoundPlayer feeds its input through ConvertOutput, which interleaves per-channel samples into
 * 16-bit values, and then into SoundPlayerBasic. There, PlayComputer hands blocks to WaveOut and
 * releases input data only when the driver's Finished callback reports them done. For recording,
 * SoundRecorderBasic's RecordComputer gives WaveIn regions of its output buffer and publishes them
 * from the Receive callback. ConvertInput then splits that interleaved stream into one signal per
 * channel. Each computer shares a notReleased counter with its driver callback under lock(this),
 * and Start/Stop drive a StartStopCondition given to the block's event handler.
 */
using System;
using System.Threading;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Hardware
{
	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	public class SoundPlayerBasic : BasicFunctionBlock
	{
		/// <summary>
		/// Flag condition read by Active; Initialize replaces this instance, so the one created
		/// there is the one the event handler sees.
		/// </summary>
		private StartStopCondition startStop;
		/// <summary>
		/// Frames that must be buffered before playback begins: initialThresholdFactor whole
		/// blocks.
		/// </summary>
		private int firstTimeSize;

		/// <summary>
		/// Only asks WaveOut whether the device accepts this format; nothing is opened.
		/// </summary>
		public static bool IsFormatSupported(
			int samplingFrequency, 
			SoundCardMode channels, 
			int bytesPerSample) 
		{
			return(WaveOut.IsSupported(samplingFrequency, channels, bytesPerSample));
		}

		/// <summary>
		/// Uses an initial threshold of 5 blocks, so playback waits for five blocks of data before
		/// the first block is played.
		/// </summary>
		public SoundPlayerBasic(
			IScheduler scheduler, 
			int samplingFrequency,
			SoundCardMode channels,
			int bytesPerSample)
			: this(scheduler, samplingFrequency, channels, 5, bytesPerSample)
		{
		}

		public SoundPlayerBasic(
			IScheduler scheduler, int samplingFrequency,
			SoundCardMode channels,
			int initialThresholdFactor,
			int bytesPerSample)
			: base("Sound Player", scheduler, 1, 0)
		{
			// Integer division into 1/25 s blocks, matching ConvertOutput; e.g. 44100 Hz gives
			// 1764 frames, and a factor of 5 then gives firstTimeSize 8820 frames.
			int blockSize = samplingFrequency / SoundPlayer.PREFERABLE_FRAMES;

			firstTimeSize = initialThresholdFactor * blockSize;

			startStop = new StartStopCondition(EventHandler);

			// The computer opens the WaveOut device in its constructor, so the device exists from
			// construction on.
			Computer = new PlayComputer(
				blockSize, samplingFrequency, 
				channels, 
				firstTimeSize,
				bytesPerSample);

			if (SoundPlayer.logger.TraceInfo)
			{
				SoundPlayer.logger.Log(
					"SoundPlayerBasic - Constructor: blockSize={0}, samplingFrequency={1}",
					blockSize, samplingFrequency);
			}
		}

		/// <summary>
		/// The computer is disposed first so its driver callback is detached before the base block
		/// is torn down; the finally makes base disposal run even if that throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					if(disposing)
					{
						((PlayComputer) this.Computer).Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			// The handler gets two conditions to evaluate: the computer's buffering test and the
			// start/stop flag.
			ICondition[] conditions = new ICondition[2];
			conditions[0] = this.Computer as ICondition;
			// A fresh instance is created here, so an Active value set before Initialize stays on
			// the discarded constructor instance.
			startStop = new StartStopCondition(EventHandler);
			conditions[1] = startStop;
			((IEventHandlerConfigure) EventHandler).Conditions = conditions;
		}

		/// <summary>
		/// Setting this notifies the event handler through StartStopCondition, so a start takes
		/// effect without waiting for new input data.
		/// </summary>
		public bool Active
		{
			get {
				return startStop.Active;
			}
			set {
				startStop.Active = value;
			}
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	internal class PlayComputer : Computer, ICondition
	{
		/// <summary>
		/// True while playback is waiting to be primed; Compute does nothing until TestCondition
		/// clears it, and Finished sets it again once the driver has drained.
		/// </summary>
		private bool firstTime = true;
		private int blockSize;
		private int channels;
		private int fs;
		private int firstTimeSize;
		/// <summary>
		/// Frames handed to WaveOut but not yet reported finished. They still sit at the front of
		/// the input window, so the next block is read after notReleased*channels samples.
		/// </summary>
		private int notReleased = 0;

		private WaveOut myOutput;

		public PlayComputer(
			int blockSize, int samplingFrequency, 
			SoundCardMode channels, 
			int firstTimeSize,
			int bytesPerSample)
		{
			this.blockSize = blockSize;
			this.channels = (int) channels;
			this.fs = samplingFrequency;
			this.firstTimeSize = firstTimeSize;

			myOutput = new WaveOut(fs, channels, bytesPerSample);
            // The driver reports completed frames through Finished, which is the only place input
            // data is released.
            myOutput.Finished += new WaveOut.FinishedEventHandler(Finished);
		}

		/// <summary>
		/// disposed is checked again inside the lock so that Compute, TestCondition and Finished,
		/// which all lock this object, never run partway while the device is closed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					lock(this)
					{
						if(!disposed)
						{
							if(disposing)
							{
								// A new delegate instance still unsubscribes, because delegate
								// equality compares target and method.
								myOutput.Finished -= new WaveOut.FinishedEventHandler(Finished);
								myOutput.Dispose();
							}
							disposed = true;
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void Compute() 
		{
			IDataAccess dataAccess = ((IBasicFunctionBlockConfigure) basicFunctionBlock).GetInput(0).DataAccess;

			// While priming, no block is played even if the handler runs; TestCondition must first
			// see firstTimeSize frames and clear the flag.
			if(firstTime)
			{
				return;
			}

			int windowStart = -1;
			int notRes = 0;
			lock(this)
			{
				int windowLength = dataAccess.WindowLength;
				// Plays as many whole blocks as fit after the unreleased ones. Example: 1764
				// frames, stereo, notReleased 1764 means the window must hold at least 7056
				// samples, and the block starts at sample offset 3528.
				while(windowLength >= (blockSize + notReleased)*channels)
				{
					// The owner of the data must call Release() to release the data
					IntPtr data = dataAccess.GetValuePointer(0, blockSize*channels, notReleased*channels);

					// If there are release data, the sound driver will synchronize when there is
					// space in the buffer
					int localWindowStart = myOutput.Play(data, blockSize) - blockSize;
					if(windowStart == -1)
					{	
						windowStart = localWindowStart;
					}
					// Advancing here moves the next read past this block and raises the threshold
					// used by TestCondition.
					notReleased += blockSize;

					notRes += blockSize;
				}
			}
		}

		/// <summary>
		/// Decides whether the handler should call Compute; the first successful test after priming
		/// also switches the computer out of priming mode.
		/// </summary>
		public bool TestCondition() 
		{
			IDataControl dataControl = ((IBasicFunctionBlockConfigure) FunctionBlock).GetInput(0).DataControl;
			bool result;

			// If Compute or Finished holds the lock, true is returned rather than blocking;
			// Compute re-checks the window under the lock and plays nothing if no block fits.
			if(!Monitor.TryEnter(this))
			{
				return true;
			}
			try
			{
				if(firstTime) 
				{
					// Wait until there is enough data to start playing to avoid underflow
					result = (dataControl.WindowLength >= (firstTimeSize + notReleased)*channels);
					firstTime = !result;
				} 
				else 
				{
					// After priming, one more block beyond the outstanding frames is enough to
					// trigger Compute.
					result = (dataControl.WindowLength >= (blockSize + notReleased)*channels);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
			return result;
		}

		/// <summary>
		/// Driver callback for finished buffers, in frames.
		/// </summary>
		private void Finished(object sender, SoundCardEventArgs args)
		{
			IDataAccess dataAccess = ((IBasicFunctionBlockConfigure) FunctionBlock).GetInput(0).DataAccess;
			lock(this)
			{
				// Releasing multiplies by channels because the input is one interleaved signal, so
				// frames become samples.
				ConsumedData(dataAccess, args.Released*channels);

				notReleased -= args.Released;
				// With nothing queued in the driver, playback re-primes before starting again,
				// which rebuilds the buffer after the driver runs dry.
				if(notReleased == 0)
				{
					firstTime = true;
				}
			}
		}
	}

	//	--------------------------------------------------------------------------------
	//	--------------------------------------------------------------------------------

	internal class SoundRecorderBasic : BasicFunctionBlock
	{
		/// <summary>
		/// Recording buffer rate: each WaveIn request covers 1/50 s.
		/// </summary>
		private const double PERIODS_PER_S = 50.0;

		private StartStopCondition startStop;

		public SoundRecorderBasic(
			IScheduler scheduler,
			int samplingFrequency, 
			SoundCardMode channels, 
			int bytesPerSample)
			: base("Sound Recorder", scheduler, 0, 1)
		{
			// The cast truncates; e.g. 44100 Hz gives 882 frames per request.
			int blockSize = (int)(samplingFrequency/PERIODS_PER_S);

			startStop = new StartStopCondition(EventHandler);

			Computer = new RecordComputer(
				blockSize, samplingFrequency, 
				channels, bytesPerSample);

			DataBufferFactory factory = DataBufferFactory.TheFactory;

			DataBufferParams par = new DataBufferParams();

			par.Name = "Sound Input";
			par.DataType = DataType.Int;
			par.Dimensions = new int[] {};
			// Room for five interleaved recording blocks; e.g. 882 frames stereo gives 8820
			// entries, stored as one signal at fs*channels.
			par.NumberOfEntries = 5 * blockSize*(int) channels;
			par.NumberOfSignals = 1;
			par.SamplingFrequency = samplingFrequency*(int) channels;
			
			for (int i = 0; i < OutputCount; ++i)
			{ 
				// The name is overwritten for each output, so every buffer gets its own indexed
				// name.
				par.Name = "Sound Recorder: Buf_" + i;
				GetOutput(i).DataConnect = factory.Create(par);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					if(disposing)
					{
						((RecordComputer) Computer).Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			ICondition[] conditions = new ICondition[2];
			conditions[0]	= Computer as ICondition;
			// As in SoundPlayerBasic, this replaces the constructor's instance, and only this one
			// is wired to the handler.
			startStop = new StartStopCondition(EventHandler);
			conditions[1] = startStop;
			((IEventHandlerConfigure) EventHandler).Conditions = conditions;
		}

		public bool Active
		{
			get {
				return startStop.Active;
			}
			set {
				startStop.Active = value;
			}
		}
	}

	//	--------------------------------------------------------------------------------
	//	--------------------------------------------------------------------------------

	internal class RecordComputer : Computer, ICondition
	{
		private int blockSize;
		private int channels;
		private int fs;
		/// <summary>
		/// Frames requested from WaveIn but not yet received. They reserve space after the
		/// published part of the output, so new requests start beyond them.
		/// </summary>
		private int notReleased = 0;

		private WaveIn myInput;

		public RecordComputer(
			int blockSize, int samplingFrequency, 
			SoundCardMode channels, 
			int bytesPerSample)
		{
			this.blockSize = blockSize;
			this.channels = (int) channels;
			this.fs = samplingFrequency;

			myInput = new WaveIn(fs, channels, bytesPerSample);
			// Receive is where recorded frames are published to the output.
			myInput.Receive +=new WaveIn.ReceiveEventHandler(Receive);
		}

		/// <summary>
		/// Same double-checked pattern as PlayComputer: the lock keeps Compute and Receive from
		/// running while the device is detached and closed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					lock(this)
					{
						if(!disposed)
						{
							if(disposing)
							{
								myInput.Receive -= new WaveIn.ReceiveEventHandler(Receive);
								myInput.Dispose();
							}
							disposed = true;
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void Compute() 
		{
			IDataAccess dataAccess = ((IBasicFunctionBlockConfigure) basicFunctionBlock).GetOutput(0).DataAccess;

			int writeStart;
			IntPtr data;
			lock(this)
			{
				// The write offset is taken, notReleased advanced and the pointer got under one
				// lock, so two Compute calls cannot hand the driver the same region, and Receive
				// cannot move the window start in between. The recording call itself runs outside
				// the lock.
				writeStart = notReleased*channels;
				// Example: 882 frames stereo with one request outstanding gives writeStart 1764;
				// the new region covers samples 1764 to 3527, and notReleased becomes 1764.
				notReleased += blockSize;

				// The owner of the data must call Release() to release the data
				data = dataAccess.GetValuePointer(0, blockSize*channels, writeStart);
			}

			// Frames recorded into this region come back through Receive.
			myInput.Record(data, blockSize);
		}
 
		public bool TestCondition() 
		{
			// Example: 882 frames stereo with one request outstanding needs at least 3528 samples
			// of room.
			IDataControl dataControl = ((IBasicFunctionBlockConfigure) basicFunctionBlock).GetOutput(0).DataControl;

			// A new recording buffer is requested only when the output has room for one block
			// beyond the samples still held by the driver. No lock is taken: a consumer's release
			// calls this under the output buffer's lock, which Receive takes while holding this
			// lock.
			return (dataControl.WindowLength >= (blockSize + notReleased)*channels);
		}

		private void Receive(object sender, SoundCardEventArgs args)
		{
			// args.Released counts frames; publishing multiplies by channels because the output is
			// a single interleaved signal.
			IDataAccess dataAccess = ((IBasicFunctionBlockConfigure) basicFunctionBlock).GetOutput(0).DataAccess;
			lock(this)
			{
				// Data is published and notReleased falls under one lock, so Compute sees
				// neither change alone and its write offset neither moves backwards over samples
				// not yet produced nor leaves a gap past them.
				ProducedData(dataAccess, args.Released*channels);
				notReleased -= args.Released;
			}
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	/// <summary>
	/// Converts the output data between interleaved short and 
	/// separate float
	/// </summary>
	internal class ConvertOutput : BasicFunctionBlock
	{
		private int blockSize;
		private int channels;

		public ConvertOutput(
			IScheduler scheduler,
			int samplingFrequency, 
			SoundCardMode mode, 
			int bytesPerSample) 
			: base("SoundPlayer Converter", scheduler, 1, 1)
		{
			// The SoundCardMode value is used directly as the channel count.
			channels = (int) mode;
			blockSize = samplingFrequency / SoundPlayer.PREFERABLE_FRAMES;

			Computer = new ConvertOutputComputer(blockSize, channels);

			DataBufferFactory factory = DataBufferFactory.TheFactory;

			DataBufferParams par = new DataBufferParams();

			par.Name = "Sound card output";
			par.DataType = DataType.Int;
			par.Dimensions = new int[] {};
			// Room for six interleaved blocks; e.g. 44100 Hz stereo gives 2*1764*6 = 21168
			// entries.
			par.NumberOfEntries = channels*blockSize*6;
			par.NumberOfSignals = 1;
			par.SamplingFrequency = samplingFrequency*channels;

			for(int i = 0; i < OutputCount; ++i)
			{
				par.Name = "Converter: Buf_" + i;
				GetOutput(i).DataConnect = factory.Create(par);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			ICondition[] conditions = new ICondition[2];
			// One condition checks the output window against a whole interleaved block, the other
			// checks the input window against one block of frames per channel.
			conditions[0] = (ICondition) new GTECondition(
				GetOutput(0).DataControl, blockSize*channels);
			conditions[1] = (ICondition) new GTECondition(
				GetInput(0).DataControl, blockSize);
			((IEventHandlerConfigure) EventHandler).Conditions = conditions;
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------
	
	internal class ConvertOutputComputer : Computer
	{
		private int blockSize;
		private int channels;
			
		public ConvertOutputComputer(int blockSize, int channels)
		{
			this.blockSize = blockSize;
			this.channels = channels;			
		}
			
		//--------------------------------------------------------------------------------

		public override unsafe void Compute() 
		{
			IDataAccess inputDataAccess = ((IBasicFunctionBlockConfigure) FunctionBlock).GetInput(0).DataAccess;
			IDataAccess outputDataAccess = ((IBasicFunctionBlockConfigure) FunctionBlock).GetOutput(0).DataAccess;

			// Converts everything that fits, not just one block. Example: 3000 input frames and
			// 4000 free output samples in stereo give min(3000, 2000) = 2000 frames, or 4000
			// values written.
			int threshold = System.Math.Min(
				inputDataAccess.WindowLength, 
				outputDataAccess.WindowLength/channels);

			IntPtr[] inputStart = new IntPtr[channels];
			IntPtr outputStart = outputDataAccess.GetValuePointer(0, threshold*channels);
			IntPtr[] inputCounter = new IntPtr[channels];

			for(int ch = 0; ch < channels; ++ch) 
			{
				// Each channel is a separate input signal, so each gets its own pointer to the
				// same threshold frames.
				inputStart[ch] = inputDataAccess.GetValuePointer(ch, threshold);
				inputCounter[ch] = inputStart[ch];
			}

			// Output values are written as 16-bit shorts, channel by channel within each frame.
			short* writeValue = (short*) outputStart.ToPointer();

			// Int input is read as 16-bit shorts and copied unchanged into the interleaved output.
			if(inputDataAccess.DataType == DataType.Int) 
			{
				for(int i = 0; i < threshold; ++i) 
				{
					for(int ch = 0; ch < channels; ++ch) 
					{
						*writeValue++ = ((short*) (inputCounter[ch]).ToPointer())[i];
					}
				}
			} 
			else if(inputDataAccess.DataType == DataType.Float) 
			{
				// Convert float to short. The float values must be between -1.0 and 1.0
				for(int i = 0; i < threshold; ++i) 
				{
					for(int ch = 0; ch < channels; ++ch) 
					{
						// Scaling by 32768 and clamping maps 0.5 to 16384, -1.0 to -32768 and 1.0
						// to 32767; the cast then truncates toward zero.
						float sample = 32768.0f*((float*) inputCounter[ch].ToPointer())[i];
						*writeValue++ = (short) System.Math.Max(-32768.0f, System.Math.Min(32767.0f, sample));
					}
				}
			} 
			else
			{
				// Any other input type throws here, after the pointers were taken but before any
				// data is produced or consumed.
				throw(new NotImplementedException("Data type" + inputDataAccess.DataType.ToString() + " is not implemented"));
			}

			// Output counts interleaved samples, while input counts frames per channel.
			ProducedData(outputDataAccess, threshold*channels);
			ConsumedData(inputDataAccess, threshold);
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	internal class ConvertInput : BasicFunctionBlock
	{
		private int blockSize;
		private int channels;

		public ConvertInput(
			IScheduler scheduler,
			int samplingFrequency, 
			SoundCardMode mode, 
			DataType dataType) 
				: base("Converter", scheduler, 1, 1)
		{
			// Type is checked at construction because Compute only handles Float and Int.
			if((dataType != DataType.Float) && (dataType != DataType.Int))
			{
				throw(new NotImplementedException("Data type" + dataType.ToString() + " is not implemented"));
			}

			channels = (int) mode;
			// 1/100 s blocks; e.g. 44100 Hz gives 441 frames per conversion.
			blockSize = samplingFrequency / SoundRecorder.PREFERABLE_FRAMES;

			Computer = new ConvertInputComputer(blockSize, channels);

			DataBufferFactory factory = DataBufferFactory.TheFactory;

			DataBufferParams par = new DataBufferParams();

			par.Name = "Sound card input";
			par.DataType = dataType;
			par.Dimensions = new int[] {};
            // One fifth of a second per channel; e.g. 44100 Hz gives 8820 entries per signal, with
            // one signal per channel.
            par.NumberOfEntries = samplingFrequency / 5;
			par.NumberOfSignals = channels;
			par.SamplingFrequency = samplingFrequency;

			for(int i = 0; i < OutputCount; ++i)
			{
				par.Name = "Converter: Buf_" + i;
				GetOutput(i).DataConnect = factory.Create(par);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			ICondition[] conditions = new ICondition[2];
			// One condition requires output room for a block per channel, the other requires a
			// whole interleaved block at the input.
			conditions[0] = (ICondition) new GTECondition(
				GetOutput(0).DataControl, blockSize);
			conditions[1] = (ICondition) new GTECondition(
				GetInput(0).DataControl, blockSize*channels);
			((IEventHandlerConfigure) EventHandler).Conditions = conditions;
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------
	
	internal class ConvertInputComputer : Computer
	{
		private int blockSize;
		private int channels;
			
		public ConvertInputComputer(int blockSize, int channels) 
		{
			this.blockSize = blockSize;
			this.channels = channels;			
		}
			
		//--------------------------------------------------------------------------------

		public override unsafe void Compute() 
		{
			// Converts exactly one block per call, reading blockSize*channels interleaved shorts
			// from the input.
			IDataAccess inputDataAccess = ((IBasicFunctionBlockConfigure) basicFunctionBlock).GetInput(0).DataAccess;
			IDataAccess outputDataAccess = ((IBasicFunctionBlockConfigure) basicFunctionBlock).GetOutput(0).DataAccess;

			IntPtr[] outputStart = new IntPtr[channels];
			IntPtr inputStart = inputDataAccess.GetValuePointer(0, blockSize*channels);
			IntPtr[] outputCounter = new IntPtr[channels];

			for(int ch = 0; ch < channels; ++ch) 
			{
				outputStart[ch] = outputDataAccess.GetValuePointer(ch, blockSize);
				outputCounter[ch] = outputStart[ch];
			}

			// The input is read in order, so sample k goes to channel k % channels at frame k /
			// channels.
			short* readValue = (short*) inputStart.ToPointer();

			// Convert short to float. The float values becomes between -1.0 and 1.0
			if(outputDataAccess.DataType == DataType.Float) 
			{
				for(int i = 0; i < blockSize; ++i) 
				{
					for(int ch = 0; ch < channels; ++ch) 
					{
						((float*) (outputCounter[ch]).ToPointer())[i] = (float) (*readValue++/32768.0);
					}
				}
			} 
			else if(outputDataAccess.DataType == DataType.Int) 
			{
				for(int i = 0; i < blockSize; ++i) 
				{
					for(int ch = 0; ch < channels; ++ch) 
					{
						((short*) (outputCounter[ch]).ToPointer())[i] = *readValue++;
					}
				}
			} 
			else
			{
				throw(new NotImplementedException("Data type" + outputDataAccess.DataType.ToString() + " is not implemented"));
			}

			// The output counts frames per channel, while the input counts interleaved samples.
			ProducedData(outputDataAccess, blockSize);
			ConsumedData(inputDataAccess, blockSize*channels);
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	/// <summary>
	/// The sound player block.
	/// Inputs: 
	///		0 - data (to be played)
	/// Outputs: 
	///		<none>
	/// </summary>
	public class SoundPlayer : ComplexFunctionBlock
	{
		/// <summary>
		/// Shared with SoundPlayerBasic for its constructor trace.
		/// </summary>
		internal static Logger logger = 
			Logger.Create(typeof(SoundPlayer));

		/// <summary>
		/// Both SoundPlayerBasic and ConvertOutput divide by this, so their block sizes match: 1/25
		/// s each.
		/// </summary>
		internal const int PREFERABLE_FRAMES = 25;

		// The basic Block that actually does the work
		private SoundPlayerBasic player;

		public SoundPlayer(IScheduler scheduler, 
			int samplingFrequency,
			SoundCardMode channels,
			int bytesPerSample) 
			: base("Soundplayer", scheduler, 1, 0)
		{
			player = new SoundPlayerBasic(scheduler, 
				samplingFrequency, 
				channels,
				bytesPerSample);
			functionBlocks.Add(player);

			// Data path: the outer input 0 feeds this converter, which feeds the player's input.
			ConvertOutput output = new ConvertOutput(scheduler, 
				samplingFrequency, 
				channels,
				bytesPerSample);
			functionBlocks.Add(output);

			((IFunctionInput) player.GetInput(0)).ConnectToPredecessor(
				(IFunctionOutput) output.GetOutput(0));
			((IFunctionInput) output.GetInput(0)).ConnectToPredecessor(
				(IFunctionOutput)(object) GetInput(0));
		}

		/// <summary>
		/// Disposing the player closes the WaveOut device through PlayComputer before the base
		/// block disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					if(disposing)
					{
						player.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public void Start()
		{
			// Playback also waits for priming, so sound begins only once firstTimeSize frames are
			// buffered.
			player.Active = true;
		}

		public void Stop()
		{
			// Clears the flag the player's handler evaluates; blocks already handed to WaveOut are
			// not recalled.
			player.Active = false;
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	/// <summary>
	/// The Sound recorder block
	/// Inputs:
	///		<none>
	/// Outputs:
	///		0 - recorded data
	/// </summary>
	public class SoundRecorder : ComplexFunctionBlock
	{
		/// <summary>
		/// Used only by ConvertInput; the recording device itself uses 1/50 s blocks.
		/// </summary>
		internal const int PREFERABLE_FRAMES = 100;
		
		private SoundRecorderBasic record;

		public SoundRecorder(IScheduler scheduler, 
			int samplingFrequency,
			SoundCardMode channels,
			DataType dataType,
			int bytesPerSample) 
			: base("SoundRecorder", scheduler, 0, 1)
		{
			// Data path: the recorder's output feeds ConvertInput, whose output is exposed as this
			// block's output 0.
			record = new SoundRecorderBasic(
				scheduler, 
				samplingFrequency, 
				channels, 
				bytesPerSample);
			functionBlocks.Add(record);

			ConvertInput input = new ConvertInput(
				scheduler, 
				samplingFrequency, 
				channels,
				dataType);
			functionBlocks.Add(input);

			((IFunctionInput)(object) GetOutput(0)).ConnectToPredecessor(
				(IFunctionOutput) input.GetOutput(0));

			((IFunctionInput) input.GetInput(0)).ConnectToPredecessor(
				(IFunctionOutput) record.GetOutput(0));

		}

		public void Start()
		{
			// Recording requests start once the flag is set and the output has room.
			record.Active = true;
		}

		public void Stop()
		{
			record.Active = false;
		}

		/// <summary>
		/// Disposing the recorder closes the WaveIn device through RecordComputer before the base
		/// block disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					if(disposing)
					{
						record.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------

	/// <summary>
	/// Returns true when Active
	/// </summary>
	/// Used to start and stop the SoundRecorders
	/// and SoundPlayers
	internal class StartStopCondition : ICondition
	{
		/// <summary>
		/// Used to sychronize with the main event handler.
		/// When this.Active is changed the it is notified.
		/// </summary>
		private IEventHandler myEventHandler;
		/// <summary>
		/// Starts false, so a block stays idle until Start is called.
		/// </summary>
		private bool active;

		/// <summary>
		/// Initializes this condition.
		/// </summary>
		/// <param name="eventHandler">
		/// When this.Active is changed the it is notified.
		/// </param>
		internal StartStopCondition(IEventHandler eventHandler)
		{
			this.myEventHandler = eventHandler;
		}

		/// <summary>
		/// Tests if this condition is true or false
		/// </summary>
		/// <returns>True if this.Active is true.</returns>
		public bool TestCondition()
		{
			return active;
		}

		/// <summary>
		/// Checks if the parent SoundPlayer is active
		/// </summary>
		/// <value>
		/// <pre>
		/// get = True if the parent SoundPlayer is "playing", false otherwise
		/// set = Starts or Stops the parent SoundPlayer. The start or stop 
		///       becomes effective when the parent SoundPlayer have processed
		///       all data in the queue
		/// </pre>
		/// </value>
		/// <remarks>
		/// <pre>
		/// Call Start() or Stop() to change the Active state
		/// </pre>
		/// </remarks>
		internal bool Active
		{
			get {
				return active;
			}
			set {
				active = value;
				// The handler is told right away so it acts on the new state without waiting for
				// new data.
				myEventHandler.NewData();
			}
		}
	}

}
