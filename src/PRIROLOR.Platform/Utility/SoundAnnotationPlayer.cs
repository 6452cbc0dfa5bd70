// SoundAnnotation.cs

using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;

using PRIROLOR.Platform.Hardware;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Utility.Win32;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// SoundAnnotationPlayer
	/// </summary>
	public class SoundAnnotationPlayer : IDisposable, ILocalizable
	{
		#region PlayingErrorEventHandler
		public delegate void PlayingErrorEventHandler(string error);
		private PlayingErrorEventHandler playingErrorEvent;
		#endregion
		#region FinishedEventHandler
		public delegate void FinishedEventHandler(object sender, EventArgs args);
		private FinishedEventHandler FinishedEvent;
		#endregion
		#region StartPlayingEventHandler
		public delegate void StartPlayingEventHandler(object sender, EventArgs args);
		private StartPlayingEventHandler startPlayingEvent;
		#endregion

		#region private variables
		private FinishedEventHandler finishedEventHandler = null;
		private int samplingFrequency = 0;
		private BinaryReader r = null;
		private IStorageFile[] myFiles = null;
		private WaveOut mySoundOut = null;
		private int maxNoOfBuffers = 5;
		private IntPtr[] buffers = null;
		private int bufferSampleLength = 0;
		private int firstFreeBuffer = 0;
		private int freeBuffers = 0;
		private int samplesRemainingToBePlayed = 0;
		private int totalReleasedSamples = 0;
		private int noOfSamples = 0;
		private bool playingSound = false;
		private int startTime;
		private int stopTime;
		private bool selection;
		private PlayingErrorEventHandler playingErrorHandler;
		private bool repeat;
		private ushort blockAlign;
		private FileStream fs;
		private SoundCardMode channels;
		private long baseStreamPosition;

		private Thread playThread = null;
		private bool runPlayThread = true;
		private AutoResetEvent playEvent = new AutoResetEvent(false);
		private bool disposed = false;

		private string invalidSamplingFrequency;
		private string invalidFileFormat;
		private string problemStarting;
		private string problemFinishing;

		private int currentFileNumber;
		private int numberOfFiles;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public SoundAnnotationPlayer()
		{
			// The play thread starts at once and sleeps on playEvent until Play sets it. Every
			// file is opened and started on that thread, never on the caller's.
			playThread = new Thread(new ThreadStart(DoPlayThread));
			playThread.Name = "SoundPlay";
			playThread.Start();

			invalidSamplingFrequency = "Sound player: Invalid sampling frequency: ";
			invalidFileFormat = "Sound player: Invalid file format or trying to read past end of sound data";
			problemStarting = "Sound player: Problem starting playing sound";
			problemFinishing = "Sound player: Problem finishing playing sound";

		}

		#region Localization

		public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			invalidSamplingFrequency = lm.GetString(assembly, contextName, componentName + ".InvalidSamplingFrequency");
			invalidFileFormat = lm.GetString(assembly, contextName, componentName + ".InvalidFileFormat");
			problemStarting = lm.GetString(assembly, contextName, componentName + ".ProblemStarting");
			problemFinishing = lm.GetString(assembly, contextName, componentName + ".ProblemFinishing");

			return true;
		}
		#endregion


		#region Events
		/// <summary>
		/// Occurs when there is a playing error
		/// </summary>
		public event PlayingErrorEventHandler PlayingError
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.playingErrorEvent = (PlayingErrorEventHandler)System.Delegate.Combine(this.playingErrorEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.playingErrorEvent = (PlayingErrorEventHandler)System.Delegate.Remove(this.playingErrorEvent,value);
			}
		}

		/// <summary>
		/// Occurs when finished playing the sound
		/// </summary>
		public event FinishedEventHandler Finished
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.FinishedEvent = (FinishedEventHandler)System.Delegate.Combine(this.FinishedEvent,value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.FinishedEvent = (FinishedEventHandler)System.Delegate.Remove(this.FinishedEvent,value);
			}
		}

		/// <summary>
		/// Occurs when starts playing the sound
		/// </summary>
		public event StartPlayingEventHandler StartPlayingEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.startPlayingEvent = (StartPlayingEventHandler)System.Delegate.Combine(this.startPlayingEvent,value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.startPlayingEvent = (StartPlayingEventHandler)System.Delegate.Remove(this.startPlayingEvent,value);
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Starts playing
		/// Note: only one sound can be played at the time
		/// </summary>
		/// <param name="myFiles">Files to play. These should be WAV files.</param>
		/// <param name="finishedEventHandler">Fired when the sound finish playing</param>
		/// <param name="playingErrorHandler">Fired when there is a playing error</param>
		/// <param name="repeat">If true, the sound is playing repeatedly</param>
		/// <returns> False if there is already a sound being played</returns>
		public bool Play(IStorageFile[] myFiles, FinishedEventHandler finishedEventHandler, 
			PlayingErrorEventHandler playingErrorHandler, bool repeat)
		{
			// Play returns false while a sound plays or while the next file of a sequence is
			// starting, because playingSound stays true across files.
			if (playingSound)
				return false;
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
			// -1 marks the times as unused. They are ignored because selection is false.
			this.startTime = -1;
			this.stopTime = -1;
			this.selection = false;
			// Play returns before any file is opened. Format and start errors arrive later through
			// the handlers, raised from the play thread.
			playEvent.Set();
			return true;
		}


		/// <summary>
		/// Starts playing
		/// Note: only one sound can be played at the time
		/// </summary>
		/// <param name="myFiles">Files to play. These should be WAV files.</param>
		/// <param name="finishedEventHandler">Fired when the sound finish playing</param>
		/// <param name="playingErrorHandler">Fired when there is a playing error</param>
		/// <param name="startTime">Start time in seconds within the first file</param>
		/// <param name="stopTime">Stop time in seconds within the last file</param>
		/// <param name="repeat">If true, the sound is playing repeatedly</param>
		/// <returns> False if there is already a sound being played</returns>
		public bool Play(IStorageFile[] myFiles, FinishedEventHandler finishedEventHandler, 
			PlayingErrorEventHandler playingErrorHandler, int startTime, int stopTime, bool repeat)
		{
			if (playingSound)
				return false;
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
		#endregion

		#region Internal methods
		/// <summary>
		/// Opens the current file and starts playing it
		/// </summary>
		private void StartPlaying()
		{
			string	path = null;
			noOfSamples = 0;
			totalReleasedSamples = 0;
			samplingFrequency = 0;

			// This is the same lock as mySoundOut_Finished, so buffer-release callbacks cannot run
			// ReadAndPlay before the buffers and reader exist.
			lock (this)
			{
				OnStartPlaying();
				// StopPlaying or Dispose may have cleared playingSound since Play set it. This
				// includes a StartPlaying handler, since the lock is reentrant on this thread.
				if (!playingSound)
				{
					// can't play the sound, so just release waiting thread
					return;
				}

				// Removing before adding keeps each handler subscribed once, though StartPlaying
				// runs again for every file and every repeat.
				this.FinishedEvent -= finishedEventHandler;
				this.FinishedEvent += finishedEventHandler;
				this.playingErrorEvent -= playingErrorHandler;
				this.playingErrorEvent += playingErrorHandler;

				// This is paired with EndDiskAccess(false) in LocalStopPlaying, which uses the
				// same currentFileNumber.
				WavHeader header = null;
				bool headerRead;
				try
				{
					path = this.myFiles[this.currentFileNumber].BeginDiskAccess(FileAccess.Read);
					fs = new FileStream(path, FileMode.Open, FileAccess.Read);
					r = new BinaryReader(fs);
					header = new WavHeader(r);
					headerRead = header.Read();
				}
				catch
				{
					headerRead = false;
				}

				if (!headerRead)
				{
					if (playingErrorEvent != null)
						playingErrorEvent(invalidFileFormat);
					LocalStopPlaying();
					OnFinished();
					return;
				}

				channels = (SoundCardMode)header.NumberOfChannels;
				samplingFrequency = (int)header.SamplingFrequency;
				blockAlign = header.BlockAlign;
				// Only 16-bit data is accepted. For example, stereo with blockAlign 4 gives 4/2 =
				// 2 bytes per sample.
				int bytesPerSample = blockAlign/(int)channels;
				if (bytesPerSample != 2)
				{
					if (playingErrorEvent != null)
						playingErrorEvent(invalidFileFormat);
					LocalStopPlaying();
					OnFinished();
					return;
				}
				if (samplingFrequency <= 0)
				{
					if (playingErrorEvent != null)
						playingErrorEvent(invalidSamplingFrequency + samplingFrequency.ToString() + " Hz");
					LocalStopPlaying();
					OnFinished();
					return;
				}
				// Sample counts in this class are per channel. One sample is one frame of
				// blockAlign bytes.
				int totalSamplesInFile = (int)header.SamplesPerChannel;
				if (selection)
				{
					if (numberOfFiles == 1)
					{
						// The stop time is clipped to the file end. At 8000 Hz an 80000-sample
						// file with start 2 and stop 15 plays 80000 - 16000 = 64000 samples. Stop
						// 5 plays (5 - 2) * 8000 = 24000.
						if (stopTime * samplingFrequency > totalSamplesInFile)
							noOfSamples = totalSamplesInFile - startTime * samplingFrequency;
						else
							noOfSamples = (stopTime - startTime) * samplingFrequency;
						// A start beyond the file end, or a stop not after the start, is reported
						// as an invalid file format.
						if (startTime * samplingFrequency > totalSamplesInFile || noOfSamples <= 0)
						{
							if (playingErrorEvent != null)
								playingErrorEvent(invalidFileFormat);
							LocalStopPlaying();
							OnFinished();
							return;
						}
						// This seeks from the current position, so it relies on header.Read()
						// leaving the stream at the start of the data. At 8000 Hz stereo, start 2
						// skips 2 * 8000 * 4 = 64000 bytes.
						r.BaseStream.Seek((int)startTime * samplingFrequency * blockAlign, SeekOrigin.Current);
					}
					else if (currentFileNumber == 0)
					{
						// With several files, startTime applies only to the first file, which then
						// plays to its end.
						noOfSamples = totalSamplesInFile - startTime * samplingFrequency;
						if (noOfSamples <= 0)
						{
							if (playingErrorEvent != null)
								playingErrorEvent(invalidFileFormat);
							LocalStopPlaying();
							OnFinished();
							return;
						}
						r.BaseStream.Seek((int)startTime * samplingFrequency * blockAlign, SeekOrigin.Current);
					}
					else if (currentFileNumber == numberOfFiles - 1)
					{
						// The last file plays from its data start up to stopTime. That count is
						// clipped to the file length.
						noOfSamples = stopTime * samplingFrequency;
						if (noOfSamples > totalSamplesInFile)
							noOfSamples = totalSamplesInFile;
						if (noOfSamples <= 0)
						{
							if (playingErrorEvent != null)
								playingErrorEvent(invalidFileFormat);
							LocalStopPlaying();
							OnFinished();
							return;
						}
						r.BaseStream.Seek(header.StartPositionOfData, SeekOrigin.Begin);
					}
					else
					{
						noOfSamples = totalSamplesInFile;
						r.BaseStream.Seek(header.StartPositionOfData, SeekOrigin.Begin);
					}
				}
				else
				{
					noOfSamples = totalSamplesInFile;
					r.BaseStream.Seek(header.StartPositionOfData, SeekOrigin.Begin);
				}
				baseStreamPosition = r.BaseStream.Position;

				// Each buffer holds one second of sound. At 8000 Hz stereo that is 8000 * 4 =
				// 32000 bytes per buffer, so at most five seconds are queued.
				bufferSampleLength = samplingFrequency;
				buffers = new IntPtr[maxNoOfBuffers];
				for (int i = 0; i < buffers.Length; i++)
					buffers[i] = Memory.GlobalAlloc(0, bufferSampleLength * blockAlign);
				freeBuffers = maxNoOfBuffers;
				firstFreeBuffer = 0;
				samplesRemainingToBePlayed = noOfSamples;

				try
				{
					mySoundOut = new WaveOut(samplingFrequency, channels, 2);
					mySoundOut.Finished += new WaveOut.FinishedEventHandler(mySoundOut_Finished);
					// This queues up to maxNoOfBuffers buffers. mySoundOut_Finished refills the
					// rest as buffers come back.
					ReadAndPlay();
				}
				catch
				{
					if (playingErrorEvent != null)
						playingErrorEvent(problemStarting);
					LocalStopPlaying();
					OnFinished();
					return;
				}
			}
		}

		/// <summary>
		/// Called when the sound card has released played buffers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void mySoundOut_Finished(object sender, SoundCardEventArgs args)
		{
			lock (this)
			{
				try
				{
					int released = args.Released;
					totalReleasedSamples += released;
					// Released samples are turned into freed buffers, rounding a partial buffer
					// up. With 8000-sample buffers, 8000 frees 1 buffer and 12000 frees 2. A short
					// last buffer counts as one.
					freeBuffers += released / bufferSampleLength;
					freeBuffers += (released % bufferSampleLength == 0 ? 0 : 1);
					// at least one buffer is released

					if (totalReleasedSamples != noOfSamples && playingSound)
						// finished? If not check buffers
					{
						if (samplesRemainingToBePlayed > 0)
						{
							ReadAndPlay();				// copy and play as many buffers as possible
						}
					}
					else if (playingSound)				// finished, so release waiting thread
					{
						// LocalStopPlaying reads currentFileNumber for EndDiskAccess, so the
						// increment must come after it.
						LocalStopPlaying();
						currentFileNumber++;
						if (currentFileNumber < numberOfFiles)
						{
							// playingSound is set back to true so that Play keeps refusing while
							// the play thread opens the next file.
							playingSound = true;
							playEvent.Set();
						}
						else if (repeat)
						{
							// A repeat starts again from the first file, with the selection times
							// applied again.
							currentFileNumber = 0;
							playingSound = true;
							playEvent.Set();
						}
						else
							OnFinished();
					}
				}
				catch
				{
					if (playingErrorEvent != null)
						playingErrorEvent(problemFinishing);
					LocalStopPlaying();
					OnFinished();
					return;
				}
			}
		}

		/// <summary>
		/// Reads file and play
		/// </summary>
		private void ReadAndPlay()
		{
			// The buffers form a ring, which assumes the device releases them in the order they
			// were queued.
			while(freeBuffers > 0 && samplesRemainingToBePlayed > 0)
			{
				int samplesToRead;
				if (samplesRemainingToBePlayed >= bufferSampleLength) 
					samplesToRead = bufferSampleLength;
				else
					samplesToRead = samplesRemainingToBePlayed;
				// If the file holds fewer bytes than asked, Marshal.Copy throws. The callers'
				// catch blocks turn that into an error event.
				byte[] bytes = r.ReadBytes(samplesToRead * blockAlign);
				Marshal.Copy(bytes, 0, buffers[firstFreeBuffer], samplesToRead * blockAlign);
				// The length passed to Play is in samples per channel, not bytes.
				mySoundOut.Play(buffers[firstFreeBuffer], samplesToRead);
				firstFreeBuffer = (firstFreeBuffer + 1) % maxNoOfBuffers;
				freeBuffers--;
				samplesRemainingToBePlayed -= samplesToRead;
			}
		}

		/// <summary>
		/// Stops playing sound and frees the playing thread, PlayingSound = false
		/// </summary>
		private void LocalStopPlaying()
		{
			if (mySoundOut != null)
			{
				// Unsubscribing first keeps buffers released by stopping from reaching
				// mySoundOut_Finished.
				mySoundOut.Finished -= new WaveOut.FinishedEventHandler (mySoundOut_Finished);
				mySoundOut.StopPlaying();
				mySoundOut.Dispose();
				mySoundOut = null;
			}
			// The buffers are freed only after the device is stopped and disposed, since it may
			// still reference them.
			FreeGlobalMemory();
			if (r != null)
			{
				r.Close();
				r = null;
			}

			// The entry may already be null, because OnFinished clears the array.
			if (myFiles[this.currentFileNumber] != null)
			{
				myFiles[this.currentFileNumber].EndDiskAccess(false);
			}

			playingSound = false;
		}

		/// <summary>
		/// Free memory for buffers
		/// </summary>
		private void FreeGlobalMemory()
		{
			if (buffers != null)
			{
				for (int i = 0; i < buffers.Length; i++)
				{
					Win32.Memory.GlobalFree(buffers[i]);
				}
				buffers = null;
			}
		}

		/// <summary>
		/// Fire the FinishedEvent
		/// </summary>
		private void OnFinished()
		{
			if (myFiles != null)
			{
				for (int i=0; i<myFiles.Length; i++)
				{
					// This nulls the entries of the array the caller passed to Play.
					myFiles[i] = null;
				}
			}

			if (FinishedEvent != null)
				FinishedEvent(this, null);
			// The per-play handlers are removed, so a later Play with other handlers does not also
			// fire these.
			this.FinishedEvent -= finishedEventHandler;
			if (playingErrorEvent != null) 
				playingErrorEvent -= playingErrorHandler;
		}
		#endregion

		#region dispose-methods
		/// <summary>
		/// Destructor
		/// </summary>
		~SoundAnnotationPlayer()
		{
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

		/// <summary>
		/// Implementation of IDisposable
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Stops the play thread and any playing sound; from the finalizer only the buffers are freed
		/// </summary>
		protected void Dispose(bool disposing)
		{
			lock(this)
			{
				if(!this.disposed)
				{
					this.disposed = true;
					if (disposing) // removing references to other objects (finalizable objects)
					{
						// The flag must be cleared before Set, so the woken play thread leaves its
						// loop instead of calling StartPlaying.
						runPlayThread = false;
						playEvent.Set();
						if (playingSound)
						{
							LocalStopPlaying();
							OnFinished();
						}
					}
					else // removing references to native resources
					{
						// From the finalizer, only the buffer memory is released.
						FreeGlobalMemory();
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Fire the StartPlaying Event
		/// </summary>
		private void OnStartPlaying()
		{
			if (startPlayingEvent != null)
				startPlayingEvent(this, null);
		}

		/// <summary>
		/// Cease playback
		/// </summary>
		public void StopPlaying()
		{
			lock (this)
			{
				if (playingSound)
				{
					LocalStopPlaying();
					OnFinished();
				}
			}
		}

		#region Public properties
		/// <summary>
		/// Gets a boolean value indicating if the object is playing sound
		/// true if sound is playing
		/// </summary>
		public bool PlayingSound
		{
			get
			{
				return(playingSound);
			}
		}
		#endregion

		/// <summary>
		/// Returns the elapsed time for a playing sound
		/// </summary>
		public int ElapsedTime
		{
			get
			{
				if (samplingFrequency == 0 || noOfSamples <= 0) 
					return 0;
				else
					return (totalReleasedSamples % noOfSamples) / samplingFrequency;
			}
		}

		/// <summary>
		/// Returns the current file number being playback
		/// </summary>
		public int CurrentFileNumber
		{
			get
			{
				return currentFileNumber;
			}
		}

		private void DoPlayThread()
		{
			while (runPlayThread)
			{
				// One Set from Play or mySoundOut_Finished leads to exactly one StartPlaying call.
				playEvent.WaitOne();
				if (runPlayThread)
				{
					StartPlaying();
				}
			}
		}
	}
}
