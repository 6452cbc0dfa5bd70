using System;
using PRIROLOR.Platform.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using System.IO;
using System.Threading;
using File = System.IO.File;

namespace PRIROLOR.BasicEnv
{
	/// <summary>
	/// SoundAnnotationRecorder wraps WaveIn which uses the underlying operating system to record sound data.
	/// </summary>
	public class SoundAnnotationRecorder: IDisposable
	{

	#region Event stuff
		public delegate void RecordingErrorEventHandler (string strError);
		private RecordingErrorEventHandler recordingErrorEventHandler;
		public event RecordingErrorEventHandler RecordingError
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				recordingErrorEventHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				recordingErrorEventHandler -= value;
			}
		}


        #endregion

		/// <summary>
		/// The event for signalling that recording has stopped.
		/// </summary>
		private AutoResetEvent recordingEnded;

		/// <summary>
		/// The number of buffers free to record into, ie, not full.
		/// </summary>
		private int noOfFreeBuffers = 5;

		/// <summary>
		/// The total number of buffers used for circular recording
		/// </summary>
		private int maxNoOfBuffers = 5;

		/// <summary>
		/// The component used to wrap the underlying operating system to do the recording
		/// </summary>
		private WaveIn recorder;

		private WavFile wavFile;

		/// <summary>
		/// True if it is recording. The Record method in WaveIn takes some time to start.
		/// </summary>
		private bool recording;

		/// <summary>
		/// True if Stop has been called, but there are still received data from the underlying operating system.
		/// </summary>
		private bool waitForRecordingStops;

		/// <summary>
		/// The buffers which are divided into io.MaxNoOfBuffers disjoint parts.
		/// </summary>
		private IntPtr buffer;

		/// <summary>
		/// The length in 16 bit samples of a buffer, ie one second of sound.
		/// </summary>
		private int bufferLength;

		/// <summary>
		/// The index of the current buffer used for recording.
		/// </summary>
		private int currentBufferNo;



		public SoundAnnotationRecorder(int samplingFrequency, SoundCardMode channels, string fileName)
		{
			wavFile = new WavFile();
			wavFile.SamplingFrequency = samplingFrequency;
			wavFile.Channels = channels;
			WaveInOut.IsFormatSupported(false, wavFile.SamplingFrequency, (int) wavFile.Channels, 2);
			recorder = new WaveIn(wavFile.SamplingFrequency, wavFile.Channels, 2);
			recorder.Receive += new PRIROLOR.Platform.Hardware.WaveIn.ReceiveEventHandler(NewSoundBuffer);
			recorder.Error += new PRIROLOR.Platform.Hardware.WaveIn.ErrorEventHandler(RecorderError);

			recording = false;
			waitForRecordingStops = false;
			currentBufferNo = 0;

			this.wavFile.FileName = fileName;

			// The length of the buffer measured as the number of 16 bit samples.
			// The number of 16 bit samples recorder per second depends on the type of sound
			// mono or stereo recording and the sampling frequency. One second clip if for mono is SamplingFrquency
			// and for stereo it is 2 * SamplingFrequency.
			// Each buffer holds one second of sound.
			bufferLength = wavFile.SamplingFrequency * (int) wavFile.Channels;

			// Create the buffer for recording
			buffer = Memory.GlobalAlloc(0, bufferLength * maxNoOfBuffers * 2 /* Each 16 bit sample is 2 bytes long */);

			noOfFreeBuffers = maxNoOfBuffers;

			recordingEnded = new AutoResetEvent(false);
		}

		/// <summary>
		/// True if it is recording. The Record method in WaveIn takes some time to start.
		/// </summary>
		public bool Recording
		{
			get
			{
				lock(this)
				{
					return waitForRecordingStops || recording;
				}
			}
		}

		/// <summary>
		/// Start the recording of sound.
		/// </summary>
		public unsafe void Start()
		{
			lock(this)
			{
				if (!Recording)
				{
					try
					{
						wavFile.Open();
					}
					catch(Exception exception)
					{
						ErrorHandler(exception.Message);
						return;
					}

					currentBufferNo = 0;

                    for (int i = 0; i < maxNoOfBuffers; i++)
					{
						// Convert the address of a short bufferLength long to a byte pointer
                        byte* ptr = (byte*)(((short*) ((IntPtr) buffer)) + bufferLength * i);

						// Set the underlying low level recording running.
                        recorder.Record(new IntPtr(ptr), wavFile.SamplingFrequency);
                        noOfFreeBuffers--;
                    }
					recording = true;
				}
				else
				{
					throw new Exception("Not allowed while recording");
				}
			}
		}

		/// <summary>
		/// Try clean recording to file and set recording off.
		/// </summary>
		/// <param name="strError">The event for signalling these errors.</param>
		private void ErrorHandler(string strError)
		{
			InternalStop();
			try
			{
				wavFile.Close();
                if (File.Exists(wavFile.FileName))
                {
                    File.Delete(wavFile.FileName);
                }
			}
			catch
			{
			}
			if (recordingErrorEventHandler != null)
			{
				recordingErrorEventHandler(strError);
			}
		}

		/// <summary>
		/// Stop recording. Called by the public Stop function and the ErrorHandler.
		/// </summary>
		private void InternalStop()
		{
			if (Recording)
			{
				if (recording)
				{
					recorder.StopRecording();
					recording = false;
				}
				// Wait until all buffers has been recorded into, i.e. until the recorder component
				// has stopped calling events.
				waitForRecordingStops = true;
			}
		}

		/// <summary>
		/// Stop recording and close the wav-file.
		/// Does not return until all errors are caught, and the wave-file is closed.
		/// </summary>
		public void Stop()
		{
			bool wait = false;
			lock(this)
			{
				if (Recording)
				{
					wait = true;
					InternalStop();
				}
			}
			if (wait)
			{
				recordingEnded.WaitOne();
			}
		}

		/// <summary>
		/// The name of the file into which to rexord
		/// </summary>
		public string FileName
		{
			get
			{
				string fileName;
				lock(this)
				{
					fileName = wavFile.FileName;
				}
				return fileName;
			}
			set
			{
				lock(this)
				{
					if (!Recording)
					{
						wavFile.FileName = value;
					}
					else
					{
						throw new Exception("Not allowed while recording");
					}
				}
			}
		}

		/// <summary>
		/// The recording sampling frequency.
		/// The unit is Hz.
		/// </summary>
		public int SamplingFrequency
		{
			get
			{
				int fS;
				lock(this)
				{
					fS = wavFile.SamplingFrequency;
				}
				return fS;
			}
			set
			{
				lock(this)
				{
					if (!Recording)
					{
						if (wavFile.SamplingFrequency != value)
						{
							wavFile.SamplingFrequency = value;
							Reconfiguration();
						}
					}
					else
					{
						throw new Exception("Not allowed while recording");
					}
				}
			}
		}

		/// <summary>
		/// The number of channels to be recorded, either Mono|Right|Left or Stereo
		/// </summary>
		public SoundCardMode Channels
		{
			get
			{
				SoundCardMode soundCardMode;
				lock (this)
				{
					soundCardMode = wavFile.Channels;
				}
				return soundCardMode;
			}
			set
			{
				lock(this)
				{
					if (!Recording)
					{
						if (wavFile.Channels != value)
						{
							wavFile.Channels = value;
							Reconfiguration();
						}
					}
					else
					{
						throw new Exception("Not allowed while recording");
					}
				}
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
		~SoundAnnotationRecorder()
		{
			Dispose(false);
		}

		/// <summary>
		/// The internal Finalize() implementation.
		/// 
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				recorder.Dispose();
				Memory.GlobalFree(buffer);
			}
		}

		private void RecorderError(object sender, Exception e)
		{
			if (recording)
			{
				ErrorHandler(e.ToString());
			}
		}

		/// <summary>
		/// Handle sound data received from the sound card.
		/// </summary>
		/// <param name="sender">The component which calls NewSoundBuffer.</param>
		/// <param name="args">The wrapped EventArguments structure from the sound card.</param>
		private void NewSoundBuffer(object sender, SoundCardEventArgs args)
		{
			int bytes;
			lock(this)
			{
				bytes = args.Received * (int) wavFile.Channels;
				Reprepare(bytes, args.Released * (int) wavFile.Channels);
			}
		}

		/// <summary>
		/// The underlying operating system has stopped using some buffers, so
		/// refill them and start recording again.
		/// </summary>
		/// <param name="received">The number of samples received.</param>
		/// <param name="free">The number of samples free in the operating systems buffers.</param>
		unsafe private void Reprepare(int received, int free)
		{
			noOfFreeBuffers = noOfFreeBuffers + (free / bufferLength);

			// Write received sound into file, re-record and re-count buffers while there secures
			// received sound which has not yet been written into the file and re-marks buffers to record into.
			while (received > 0)
			{
				if (received >= bufferLength)
				{
                    // Convert the address of a short bufferLength long to a byte pointer
                    byte* ptr = (byte*)(((short*)((IntPtr)buffer)) + currentBufferNo * bufferLength);
					IntPtr ptrToBeWritten = new IntPtr(ptr);
					try
					{
						received -= bufferLength;
						wavFile.Write(ptrToBeWritten, bufferLength);
					}
					catch (Exception e)
					{
						ErrorHandler(e.Message);
					}
				}
				else
				{
                    // Convert the address of a short bufferLength long to a byte pointer
                    byte* ptr = (byte*)(((short*)((IntPtr)buffer)) + currentBufferNo * bufferLength);
					IntPtr ptrToBeWritten = new IntPtr(ptr);
					try
					{
						wavFile.Write(ptrToBeWritten, received);
					}
					catch (Exception e)
					{
						ErrorHandler(e.Message);
					}
					received = 0;
				}

				if (recording)
				{
                    // Convert the address of a short bufferLength long to a byte pointer
                    byte* ptr = (byte*)(((short*)((IntPtr)buffer)) + currentBufferNo * bufferLength);
                    recorder.Record(new IntPtr(ptr), wavFile.SamplingFrequency);
                    noOfFreeBuffers--;
				}
				currentBufferNo++;
				if (currentBufferNo >= maxNoOfBuffers)
				{
					currentBufferNo = 0;
				}
			}

            if (!recording && noOfFreeBuffers == maxNoOfBuffers && waitForRecordingStops)
            {
				try
				{
					waitForRecordingStops = false;
					wavFile.Close();
					recordingEnded.Set();
				}
				catch (Exception e)
				{
					ErrorHandler(e.Message);
				}
			}
		}

		/// <summary>
		/// Restart the recorder component, because the recording sound card mode or sampling rate
		/// have been altered.
		/// </summary>
		private void Reconfiguration()
		{
			recorder.Receive -= new PRIROLOR.Platform.Hardware.WaveIn.ReceiveEventHandler(NewSoundBuffer);
			recorder.Dispose();
			// Using "new" code is maybe not a beautiful low command level programming, but it works
			recorder = new WaveIn(wavFile.SamplingFrequency, wavFile.Channels, 2);
			recorder.Receive += new PRIROLOR.Platform.Hardware.WaveIn.ReceiveEventHandler(NewSoundBuffer);
			// Allocate new buffers with respect that the length has been altered
			bufferLength = wavFile.SamplingFrequency * (int) wavFile.Channels;
			Memory.GlobalFree(buffer);
			buffer = Memory.GlobalAlloc(0, bufferLength * maxNoOfBuffers * 2);
		}
	}
}
