using System;
using System.IO;
using PRIROLOR.Platform.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.BasicEnv.Storage;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv
{
	/// <summary>
	/// SoundAnnotationPlayer uses WaveOut to play sound data from the given files.
	/// </summary>
	public class SoundAnnotationPlayer : IDisposable, ILocalizable
	{
		#region Event stuff

		public delegate void BufferPlayedEventHandler(object sender, EventArgs args);
		public delegate void FinishedEventHandler(object sender, EventArgs args);
		public delegate void PlayingErrorEventHandler(string error);
		public delegate void StartPlayingEventHandler(object sender, EventArgs args);
		public delegate void ZeroDigitalGainEventHandler(object sender);

		private PlayingErrorEventHandler playingErrorEventHandler;
		public event PlayingErrorEventHandler PlayingError
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				playingErrorEventHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				playingErrorEventHandler -= value;
			}
		}

		private FinishedEventHandler finishedHandlers;
		public event FinishedEventHandler Finished
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				finishedHandlers += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				finishedHandlers -= value;
			}
		}

		private StartPlayingEventHandler startPlayingEventHandler;
		public event StartPlayingEventHandler StartPlayingEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				startPlayingEventHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				startPlayingEventHandler -= value;
			}
		}

		private BufferPlayedEventHandler bufferPlayedEventHandler;
		public event BufferPlayedEventHandler BufferPlayedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				bufferPlayedEventHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				bufferPlayedEventHandler -= value;
			}
		}
		
		private ZeroDigitalGainEventHandler zeroDigitalGainHandlers;
		private event ZeroDigitalGainEventHandler ZeroDigitalGainEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				zeroDigitalGainHandlers += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				zeroDigitalGainHandlers -= value;
			}
		}
		#endregion

		// For playing selection
		private int startTime;
		private int stopTime;
		private bool selection;
		// Event handlers for Play 
		private FinishedEventHandler finishedEventHandler;
		private PlayingErrorEventHandler playingErrorHandler;

		private bool repeat;
		private int samplingFrequency;
		// Bytes for one sound sample
		// For 16 Bit mono, blockAlign = 2, for 16 Bit stereo, blockAlign = 4
		private ushort blockAlign;
		// Bytes for one sound sample from one channel
		// For either 16 or 8 Bit, bitsPerSample = 16
		private short bytesPerSample;
		private FileStream fs;
		private BinaryReader r;
		private IStorageFile[] myFiles;
		private WaveOut mySoundOut;
		private SoundCardMode channels;
		private long baseStreamPosition;

		private IntPtr[] buffers;

		private int maxNoOfBuffers = 5;

		// No of samples per buffer.
		// The number of samples is the same for all buffers, no matter whether the sound is mono or stereo.
		private int bufferSampleLength;
		private int firstFreeBuffer;
		// the number of buffers free to prepare, ie, not yet played
		private int freeBuffers;

		// The number of samples remaining to be written into
		// one of the buffers which will be played later
		private int samplesRemainingToBePlayed;

		private int totalReleasedSamples;
		private int noOfSamples;
		
		private bool playingSound;
		private Thread playThread;
		private bool runPlayThread = true;
		private System.Threading.AutoResetEvent playEvent = new System.Threading.AutoResetEvent(false);

		private bool disposed = false;

		// localizable strings
		private string invalidSamplingFrequency;
		private string invalidFileFormat;
		private string problemStarting;
		private string problemFinishing;
		private short scaleFactor = 1;
        private int currentFileNumber;
        private int numberOfFiles;
        private ZeroDigitalGainEventHandler zeroDigitalGainEventHandler;


		public SoundAnnotationPlayer()
		{
			playThread = new Thread(new System.Threading.ThreadStart(DoPlayThread));
			playThread.Name = "SoundPlay";
			playThread.Start();

			invalidSamplingFrequency = "Sound player: Invalid sampling frequency: ";
			invalidFileFormat = "Sound player: Invalid file format or trying to read past end of sound data";
			problemStarting = "Sound player: Problem starting playing sound";
			problemFinishing = "Sound player: Problem finishing playing sound";
		}

		public bool Localize (ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
		{
			invalidSamplingFrequency = lm.GetString (assembly, contextName, componentName + ".InvalidSamplingFrequency");
			invalidFileFormat = lm.GetString (assembly, contextName, componentName + ".InvalidFileFormat");
			problemStarting = lm.GetString (assembly, contextName, componentName + ".ProblemStarting");
			problemFinishing = lm.GetString (assembly, contextName, componentName + ".ProblemFinishing");

			return true;
		}

		/* 
		 * Play
		 * 
		 * Description:
		 *	Start playing sound
		 * Argument
		 *  myFiles  input
		 *		The files containing sound data to be played
		 *  finishedEventHandler input
		 *		The event handler to be signaled when the sound is finished playing
		 *	playingErrorHandler input
		 *		The event handler to be signaled in case of syntax errors or
		 *		unexpected end of the sound material
		 * Return value
		 *	true	If sound playing has been facilitated
		 *	false	If sound playing has NOT been able to be facilitated.
		 *		        This is the case if sound is already playing
		 *		        or no files are given
		 */
		public bool Play (IStorageFile[] myFiles, FinishedEventHandler finishedEventHandler, PlayingErrorEventHandler playingErrorHandler, bool repeat)
		{
			if (playingSound)
			{
				return false;
			}
			playingSound = true;

			this.myFiles = myFiles;
			if (myFiles == null)
			{
				playingSound = false;
				return false;
			}
			numberOfFiles = myFiles.Length;
			currentFileNumber = 0;

			this.finishedEventHandler = finishedEventHandler;
			this.playingErrorHandler = playingErrorHandler;
			this.repeat = repeat;
			startTime = -1;
			stopTime = -1;
			selection = false;
			playEvent.Set();

			return true;
		}

		public bool Play(IStorageFile[] myFiles, FinishedEventHandler finishedEventHandler, PlayingErrorEventHandler playingErrorHandler, int startTime, int stopTime, bool repeat)
		{
			if (playingSound)
			{
				return false;
			}
			playingSound = true;

			this.myFiles = myFiles;
			if (myFiles == null)
			{
				playingSound = false;
				return false;
			}
			numberOfFiles = myFiles.Length;
			currentFileNumber = 0;

			this.finishedEventHandler = finishedEventHandler;
			this.playingErrorHandler = playingErrorHandler;
			this.startTime = startTime;
			this.stopTime = stopTime;
			selection = true;
			this.repeat = repeat;
			playEvent.Set();

			return true;
		}

    	public float DigitalGain
        {
            set
            {
					scaleFactor = (short) Math.Pow (10, value / 20);
					if (scaleFactor < 1)
					{
						scaleFactor = 1;
					}
            }
        }

        public ZeroDigitalGainEventHandler ZeroDigitalGain
        {
			set 
			{
				zeroDigitalGainEventHandler = value;
			}
        }

        [DllImport("SoundAnnotationScaling.dll", EntryPoint = "Scaling", SetLastError = true)]
        public static extern bool Scaling(IntPtr buffer, int bufferLength, short bytesPerSample, short scaleFactor);

        [DllImport("SoundAnnotationScaling.dll", EntryPoint = "CopyWaveTo16Bit", SetLastError = true)]
        public static extern bool CopyWaveTo16Bit(IntPtr bufferIn, IntPtr bufferOut, int bufferOutLength, short bytesPerSample);

        [DllImport("SoundAnnotationScaling.dll", EntryPoint = "CopyAndScaleWaveTo16Bit", SetLastError = true)]
        public static extern bool CopyAndScaleWaveTo16Bit(IntPtr bufferIn, IntPtr bufferOut, int bufferOutLength, short bytesPerSample, short scaleFactor);

		/* StartPlaying
		 * 
		 * Description:
		 *	If StartPlaying finds out all neccessary input information to play the sound
		 *  material its allocates sound buffers and writes the initial output information
		 *  into them.
		 *  If not, the sound playing is stopped
		 * Arguments:
		 *	None
		 * Return value:
		 *	None
		 */
		private void StartPlaying()
		{
			string strFileName = null;
			noOfSamples = 0;
			totalReleasedSamples = 0;
			samplingFrequency = 0;

			lock (this)
			{
				try
				{				
					OnStartPlaying ();
					if (!playingSound)
						return;

					finishedHandlers -= this.finishedEventHandler;
					finishedHandlers += this.finishedEventHandler;

					playingErrorEventHandler -= this.playingErrorHandler;
					playingErrorEventHandler += this.playingErrorHandler;

					zeroDigitalGainHandlers -= this.zeroDigitalGainEventHandler;
					zeroDigitalGainHandlers += this.zeroDigitalGainEventHandler;

					if ((myFiles == null) || 
						(currentFileNumber >= myFiles.Length) ||
						(myFiles[currentFileNumber] == null))
					{
						if (playingErrorEventHandler != null)
							playingErrorEventHandler (invalidFileFormat);
						LocalStopPlaying();
						OnFinished ();
						return;
					}

					strFileName = ((IStorageNode) myFiles[currentFileNumber]).BeginDiskAccess(System.IO.FileAccess.Read);
					fs = new FileStream(strFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					r = new BinaryReader(fs);

					WavHeader wavHeader = new WavHeader(r);
					if (!wavHeader.Read())
					{
						if (playingErrorEventHandler != null)
						{
							playingErrorEventHandler(invalidFileFormat);
						}

						LocalStopPlaying();
						OnFinished ();
						return;
					}

					if (wavHeader.BlockAlign == 2 && zeroDigitalGainHandlers != null)
					{
						scaleFactor = 1;
						zeroDigitalGainHandlers(this);
					}

					channels = (SoundCardMode) wavHeader.NumberOfChannels;
					samplingFrequency = (int) wavHeader.SamplingFrequency;
					blockAlign = wavHeader.BlockAlign;

					if ((int) channels <= 0 || blockAlign < (int) channels)
					{
						if (playingErrorEventHandler != null)
						{
							playingErrorEventHandler(invalidFileFormat);
						}
						LocalStopPlaying();
						OnFinished ();
						return;
					}

					bytesPerSample = (short)(blockAlign / (short) channels);


					if (samplingFrequency <= 0)
					{
						if (playingErrorEventHandler != null)
						{
							playingErrorEventHandler(invalidSamplingFrequency + samplingFrequency.ToString () + " Hz");
						}
						LocalStopPlaying();
						OnFinished ();
						return;
					}

					int totalNoOfSamplesInFile = (int) wavHeader.SamplesPerChannel;

					if (selection)
					{
                        if (numberOfFiles == 1)
                        {
                            if (stopTime * samplingFrequency > totalNoOfSamplesInFile)
                            {
                                noOfSamples = totalNoOfSamplesInFile - startTime * samplingFrequency;
                            }
                            else
                            {
                                noOfSamples = (stopTime - startTime) * samplingFrequency;
                            }

                            if (((startTime * samplingFrequency) > totalNoOfSamplesInFile) ||
                                (noOfSamples <= 0))
                            {
                                if (playingErrorEventHandler != null)
                                {
                                    playingErrorEventHandler(invalidFileFormat);
                                }					
                                LocalStopPlaying();
                                OnFinished();
                                return;
                            }

                            r.BaseStream.Seek(wavHeader.StartPositionOfData + startTime * samplingFrequency * blockAlign, SeekOrigin.Begin);
                        }
                        else if (currentFileNumber == 0)
                        {
                            noOfSamples = totalNoOfSamplesInFile - startTime * samplingFrequency;

                            if (noOfSamples <= 0)
                            {
                                if (playingErrorEventHandler != null)
                                {
                                    playingErrorEventHandler(invalidFileFormat);
                                }
                                LocalStopPlaying();
                                OnFinished();
                                return;
                            }
                            r.BaseStream.Seek(wavHeader.StartPositionOfData + startTime * samplingFrequency * blockAlign, SeekOrigin.Begin);
                        }
                        else if (currentFileNumber == numberOfFiles - 1)
                        {
                            noOfSamples = Math.Min(stopTime * samplingFrequency, totalNoOfSamplesInFile);
                            if (noOfSamples <= 0)
                            {
                                if (playingErrorEventHandler != null)
                                {
                                    playingErrorEventHandler(invalidFileFormat);
                                }
                                LocalStopPlaying();
                                OnFinished();
                                return;
                            }

                            r.BaseStream.Seek(wavHeader.StartPositionOfData, SeekOrigin.Begin);
                        }
                        else
                        {
                            noOfSamples = totalNoOfSamplesInFile;
                            r.BaseStream.Seek(wavHeader.StartPositionOfData, SeekOrigin.Begin);
                        }
					}
					else
					{
						noOfSamples = totalNoOfSamplesInFile;
						r.BaseStream.Seek (wavHeader.StartPositionOfData, SeekOrigin.Begin);
					}
					baseStreamPosition = r.BaseStream.Position;

					// Let a buffer hold 200 ms
					bufferSampleLength = samplingFrequency / 5;
					buffers = new IntPtr[maxNoOfBuffers];
	
					for (int i = 0; i < buffers.Length; i++)
					{
						buffers[i] = Memory.GlobalAlloc(0, bufferSampleLength * (int) channels * 2);
					}

					freeBuffers = maxNoOfBuffers;
					firstFreeBuffer = 0;
					samplesRemainingToBePlayed = noOfSamples;

					try
					{
						mySoundOut = new WaveOut(samplingFrequency, channels, 2);
						mySoundOut.Finished += new PRIROLOR.Platform.Hardware.WaveOut.FinishedEventHandler(mySoundOut_Finished);
						ReadAndPlay();
					}
					catch (Exception exception)
					{
						Console.WriteLine(exception);
						if (playingErrorEventHandler != null)
						{
							playingErrorEventHandler(problemStarting);
						}

						// If an exception occurred, here, it is probably so
						// serious that the collected sound data needs to be thrown away.
						LocalStopPlaying();
						OnFinished ();
						return;
					}
				}
				catch (Exception exception)
				{
					Console.WriteLine(exception);
					if (playingErrorEventHandler != null)
					{
						playingErrorEventHandler(invalidFileFormat);
					}
					LocalStopPlaying();
					OnFinished ();
					return;
				}
				finally
				{
					// All allocated global memory is freed in Dispose
				}
			}
		}

		private void mySoundOut_Finished(object sender, SoundCardEventArgs args)
		{
			int released;

			lock (this)
			{
				try
				{
					released = args.Released;
					totalReleasedSamples += released;

					// Call this eventhandler in order to sychronize visual presentation of the sound
					if (bufferPlayedEventHandler != null)
					{
						bufferPlayedEventHandler(this, null);
					}

					freeBuffers += (released / bufferSampleLength);
					freeBuffers += ((released % bufferSampleLength == 0) ? 0 : 1);

					// If not all samples are returned and
					// we are still playing, i.e. should ReadAndPlay
					if ((totalReleasedSamples != noOfSamples) && 
						 playingSound != false)
					{
						if (samplesRemainingToBePlayed > 0)
						{
							ReadAndPlay();
						}
					}
					else
					{
						if (playingSound)
						{
							LocalStopPlaying();
							++currentFileNumber;
							if (currentFileNumber < numberOfFiles)
							{
								playingSound = true;
								playEvent.Set();
							}
							else if (repeat)
							{
								currentFileNumber = 0;
								playingSound = true;
								playEvent.Set();
							}
							else
							{
								OnFinished();
							}
						}
					}
				}
				catch(Exception e)
				{
					Console.WriteLine(e);
					if (playingErrorEventHandler != null)
					{
						playingErrorEventHandler(problemFinishing);
					}
					LocalStopPlaying();
					OnFinished ();
					return;
				}
			}
		}

		/* ReadAndPlay
		 * 
		 * Description:
		 *	Reads and prepares from a sound file and
		 *  plays by means of the WaveOut instance.
		 *  This process continues until there are no
		 *  more free buffers free to prepare or
		 *  the sound material has been prepared (ie read sound data)
		 *  Prior to prepration of the sound data
		 *  it is scaled with the digital gain/scale factor parameter.
		 *  According to these tasks
		 *  Read and play are combined in this method.
		 * Argument:
		 *	None
		 * Return value:
		 *	None
		 */
		unsafe private void ReadAndPlay()
		{
			// Continue while there are free buffers and
			// sound material remaining to be prepared.
			while ((freeBuffers > 0) && (samplesRemainingToBePlayed > 0))
			{
				// The number of buffer samples to prepare
				int copySampleLength;

				// If we have enough data to prepare
				// the whole remaining buffer
				if (samplesRemainingToBePlayed >= bufferSampleLength)
				{
					copySampleLength = bufferSampleLength;
				}
				else // We do not have enough data to 
				// prepared the whole remaining buffer
				{
					copySampleLength = samplesRemainingToBePlayed;
				}

				int byteLength = copySampleLength * blockAlign;

				byte[] inputBytes = r.ReadBytes(byteLength);
				if (inputBytes.Length < byteLength)
				{
					throw new EndOfStreamException(invalidFileFormat);
				}

				IntPtr buffer = buffers[firstFreeBuffer];


                fixed (byte* bytePointer = inputBytes)
                {
					CopyAndScaleWaveTo16Bit(new IntPtr(bytePointer), buffer, copySampleLength * (int)channels, bytesPerSample, scaleFactor);
                }

				mySoundOut.Play(buffer, copySampleLength);
				
				// Modulo operation needed if
				// the first free buffer exceeds the maximum number of
				// buffers available
				firstFreeBuffer = (firstFreeBuffer + 1) % maxNoOfBuffers;
				--freeBuffers;
				samplesRemainingToBePlayed -= copySampleLength;
			}
		}

		private void LocalStopPlaying()
		{

			if (mySoundOut != null)
			{
				mySoundOut.Finished -= new PRIROLOR.Platform.Hardware.WaveOut.FinishedEventHandler(mySoundOut_Finished);
				mySoundOut.StopPlaying();
				mySoundOut.Dispose();
				mySoundOut = null;
			}
			
			FreeGlobalMemory();

			if (r != null)
			{
				r.Close();
				r = null;
			}

			if (myFiles != null && currentFileNumber < myFiles.Length &&
				myFiles[currentFileNumber] != null)
			{
				((IStorageNode) myFiles[currentFileNumber]).EndDiskAccess(false);
			}

			playingSound = false;
		}

		private void FreeGlobalMemory ()
		{
			if (buffers != null)
			{
				for (int i = 0; i < buffers.Length; i++)
				{
					Memory.GlobalFree(buffers[i]);
				}
				// For faster garbage collection in Finalize
				buffers = null;
			}
		}

		private void OnFinished ()
		{
			if (myFiles != null)
			{
				for (int i = 0; i < myFiles.Length; i++)
				{
					myFiles[i] = null;
				}
			}

			// For Garbage collection getting target
			if (finishedHandlers != null)
			{
				finishedHandlers(this, null);
				finishedHandlers -= this.finishedEventHandler;
			}

			if (playingErrorEventHandler != null)
			{
				playingErrorEventHandler -= this.playingErrorHandler;
			}

			if (zeroDigitalGainHandlers != null)
			{
				zeroDigitalGainHandlers -= this.zeroDigitalGainEventHandler;
			}
		}

		~SoundAnnotationPlayer()
		{
			Dispose(false);
		}

		public bool Disposed
		{
			get
			{
				return disposed;
			}
		}

		/// <summary>
		/// The IDisposable.Dispose() implementation specified in
		/// System.IDisposable.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// The internal Finalize() implementation.
		/// 
		/// </summary>
		protected void Dispose(bool disposing)
		{
			lock(this)
			{
				if (!disposed)
				{
					disposed = true;

					if (disposing)
					{
						runPlayThread = false;
						playEvent.Set();

						if (playingSound)
						{
							LocalStopPlaying();
							OnFinished ();
						}
					}
					else
					{
						FreeGlobalMemory();
					}
				}
			}
		}

		/*
		 * OnStartPlaying
		 * 
		 * Description
		 *	Signal to consumers that the sound annotation player
		 *  has started playing
		 * Arguments
		 *  None
		 * Return value
		 *	None
		 */
		private void OnStartPlaying ()
		{
			if (startPlayingEventHandler != null)
			{
				startPlayingEventHandler(this, null);
			}
		}

		/*
		 * StopPlaying
		 * 
		 * Description
		 *	Public way of stopping sound playing enclosed in a lock.
		 *	Signals the consumer that sound playing has ended
		 * Arguments
		 *	None
		 * Return value
		 *	None
		 */
		public void StopPlaying ()
		{
			lock (this)
			{
				if (playingSound)
				{	
					LocalStopPlaying();
					OnFinished ();
				}
			}
		}

		/*
		 * PlayingSound
		 * 
		 * Description
		 *	Indicating whether the SoundAnnotationPlayer is currently playing or not
		 * Arguments
		 *	None
		 * Return value
		 *	None
		 */
		public bool PlayingSound
		{
			get
			{
				return playingSound;
			}
		}

		public int ElapsedTime
		{
			get
			{
				if (samplingFrequency == 0 || noOfSamples <= 0)
				{
					return 0;
				}

				return (totalReleasedSamples % noOfSamples) / samplingFrequency;
			}
		}

        public int CurrentFileNumber
        {
            get
            {
                return currentFileNumber;
            }
        }

		private void DoPlayThread()
		{
			while(runPlayThread)
			{
				// Wait for wake up signal
				playEvent.WaitOne();

				if (runPlayThread)
				{
					StartPlaying();
				}
			}
		}
	}
}
