/*
 * Records 16-bit sound from a WaveIn device into a WAV file through a ring of five buffers cut
 * from one global memory block. The constructor checks the format, creates the device and
 * allocates the block; Start opens the file and queues every buffer with the device. Each Receive
 * callback writes the filled data to the file and, while recording, hands that buffer back to the
 * device. Stop ends capture, then blocks until the callback has seen all buffers come back, closed
 * the file and signalled recordingEnded. Setters change format only when idle; errors stop
 * capture, delete the file and raise RecordingError.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using PRIROLOR.Platform.Hardware;
using PRIROLOR.Platform.Utility.Win32;
using File = System.IO.File;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Records sound into .wav-file
    /// Use only 16 bit, 8 bit is not supported.
    /// </summary>
    public class SoundAnnotationRecorder : IDisposable
    {
        public delegate void RecordingErrorEventHandler(string strError);
        private WaveIn recorder = null;
        private bool recording = false;
        /// <summary>
        /// Set by InternalStop once capture stops and cleared by Reprepare after the last data is
        /// written and the file closed, so Recording stays true over that gap.
        /// </summary>
        private bool waitForRecordingStops = false;
        /// <summary>
        /// Counts 16-bit values per buffer, one second of audio: sampling frequency times channels,
        /// e.g. 8000 Hz stereo gives 16000 values, 32000 bytes.
        /// </summary>
        private int bufferLength = 0;
        private int currentBufferNo = 0;
        /// <summary>
        /// Buffers not currently held by the device; Start takes all five, Reprepare adds back
        /// released ones and subtracts each one re-queued.
        /// </summary>
        private int noOfFreeBuffers = 5;
        private int maxNoOfBuffers = 5;
        private RecordingErrorEventHandler recordingErrorEvent;
        /// <summary>
        /// Set by Reprepare after the file is closed following a stop; Stop waits on it.
        /// </summary>
        private AutoResetEvent recordingEnded;
        private WavFile wavFile;
        /// <summary>
        /// One block holding maxNoOfBuffers buffers back to back, each bufferLength shorts long.
        /// </summary>
        private IntPtr buffer;

        /// <summary>
        /// Occurs when there is a recording error
        /// </summary>
        public event RecordingErrorEventHandler RecordingError
        {
            // Synchronized on an instance accessor locks the instance, the same monitor the
            // lock(this) blocks use.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                recordingErrorEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                recordingErrorEvent -= value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="samplingFrequency">Sampling frequency</param>
        /// <param name="channels">Number of channels</param>
        /// <param name="fileName">File name of the written .wav-file</param>
        public SoundAnnotationRecorder(int samplingFrequency, SoundCardMode channels, string fileName)
        {
            wavFile = new WavFile();
            wavFile.SamplingFrequency = samplingFrequency;
            wavFile.Channels = channels;
            // throws exception if format isn't supported
            WaveInOut.IsFormatSupported(false, wavFile.SamplingFrequency, (int)wavFile.Channels, 2);
            recorder = new WaveIn(wavFile.SamplingFrequency, wavFile.Channels, 2);
            recorder.Receive += new WaveIn.ReceiveEventHandler(NewSoundBuffer);
            recorder.Error += new WaveIn.ErrorEventHandler(RecorderError);
            recording = false;
            waitForRecordingStops = false;
            currentBufferNo = 0;
            wavFile.FileName = fileName;
            bufferLength = wavFile.SamplingFrequency * (int)wavFile.Channels;
            // sizeof(Int16) turns the value count into bytes, so the block holds five seconds of
            // audio.
            buffer = Memory.GlobalAlloc(0, bufferLength * maxNoOfBuffers *  sizeof( System.Int16 )); 
            noOfFreeBuffers = maxNoOfBuffers;
            recordingEnded = new AutoResetEvent(false);
        }

        #region Public synchronized methods
        /// <summary>
        /// True while recording or while the last data is still being written
        /// </summary>
        public bool Recording
        {
            get
            {				
                lock (this)
                {
                    // Covers both the capture phase and the drain phase, so Start and the setters
                    // are refused until the file has been closed.
                    if (waitForRecordingStops || recording)			
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Starts recording
        /// </summary>
        public unsafe void Start()
        {
            lock (this)
            {
                if (!Recording)
                {
                    try
                    { 
                        wavFile.Open();		// note: file is not closed until recording is stopped!
                    }
                    catch (Exception e)
                    {
                        ErrorHandler(e.Message);
                        return;
                    }
                    currentBufferNo = 0;
                    for (int i = 0; i < maxNoOfBuffers; i++)
                    {
                        // Arithmetic on short* steps bufferLength values per index, so buffer i
                        // starts at byte offset i * bufferLength * 2.
                        byte* b = ( byte* )( ( ( short* )( void* )buffer ) + bufferLength * i );
                        IntPtr p = ( IntPtr )( void* )b;
                        // The length passed is SamplingFrequency; NewSoundBuffer multiplies the
                        // counts the device reports by the channel count to get values in these
                        // buffers.
                        recorder.Record(p, wavFile.SamplingFrequency);
                        noOfFreeBuffers--;
                    }
                    recording = true;
                }
                else
                    throw new Exception("Not allowed while recording");
            }
        }
        #endregion

        #region Private methods
        private void ErrorHandler(string strError) 
        {
            // Stops capture first so no buffer is re-queued while the damaged file is closed and
            // deleted.
            InternalStop();
            try
            {			// delete (probably) damaged file
                wavFile.Close();
                if (File.Exists(wavFile.FileName))
                    File.Delete(wavFile.FileName);
            }
            catch { }
            if (recordingErrorEvent != null) 
                recordingErrorEvent(strError);
        }

        /// <summary>
        /// Stop recording synchroznized
        /// </summary>
        private void InternalStop()
        {
            if (Recording)
            {
                // If capture already stopped, only the drain flag is set again; callers hold the
                // lock.
                if (recording)
                {
                    recorder.StopRecording();
                    recording = false;
                }
                waitForRecordingStops = true;
            }
        }
        #endregion

        #region More public synchronized methods
        /// <summary>
        /// Stop recording
        /// </summary>
        public void Stop()
        {
            // Waits outside the lock because NewSoundBuffer takes the same lock to finish the
            // file; waiting inside it would block the callback that signals recordingEnded.
            bool wait = false;
            lock (this)
            {
                if (Recording)
                {
                    wait = true;
                    InternalStop();
                }
            }
            if (wait)
                recordingEnded.WaitOne();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Name of the .wav file
        /// </summary>
        public string FileName
        {
            get
            {
                string fileName;
                lock (this)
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
                        wavFile.FileName = value;
                    else
                        throw new Exception("Not allowed while recording");
                }
            }
        }

        /// <summary>
        /// Sampling frequency
        /// </summary>
        public int SamplingFrequency
        {
            get
            {
                int frequency;
                lock (this)
                {
                    frequency = wavFile.SamplingFrequency;
                }
                return frequency;
            }
            set
            {
                lock(this)
                {
                    if (!Recording)
                    {
                        // Only an actual change rebuilds the device and buffers.
                        if (wavFile.SamplingFrequency != value)
                        {
                            wavFile.SamplingFrequency = value;
                            Reconfiguration();
                        }    
                    }
                    else
                        throw new Exception("Not allowed while recording");							
                }
            }
        }

        /// <summary>
        /// Number of channels
        /// </summary>
        public SoundCardMode Channels
        {
            get
            {
                SoundCardMode mode;
                lock (this)
                {
                    mode = wavFile.Channels;
                }
                return mode;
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
                        throw new Exception("Not allowed while recording");								   
                }
            }
        }
        #endregion
        #region Dispose-methods
        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SoundAnnotationRecorder()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Frees the buffer memory and the recorder when disposing
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // The finalizer path frees nothing, so the buffer block is only released through
            // Dispose().
            if (disposing) // removing references to other objects (finalizable objects)
            {
                Memory.GlobalFree(buffer);
                recorder.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Error event received from recorder. Calls ErrorHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecorderError(object sender, Exception e)
        {
            // Errors reported after capture has stopped are ignored.
            if (recording)
                ErrorHandler(e.ToString());
        }

        /// <summary>
        /// Receive event received from recorder. Start reconstructing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void NewSoundBuffer(object sender, SoundCardEventArgs args)
        {
            // synchronized
            lock(this)
            {
                // Scales device counts to 16-bit values, e.g. 8000 received in stereo is 16000
                // values, exactly one buffer at 8000 Hz.
                int received1 = args.Received * (int)wavFile.Channels;
                Reprepare(received1, args.Released * (int)wavFile.Channels);
            }
        }

        /// <summary>
        /// Writes new received data and prepares for more received data
        /// </summary>
        /// <param name="received"></param>
        /// <param name="free"></param>
        private unsafe void Reprepare(int received, int free)
        {
            // Integer division: 16000 released with bufferLength 16000 adds one buffer, 15999 adds
            // none.
            noOfFreeBuffers += free/bufferLength;		// at least (free/bufferLength + ...) buffers are free

            // write new data into the file
            while (received > 0)
            {
                // Data is taken from currentBufferNo, which relies on the device returning buffers
                // in the order they were queued.
                if (received >= bufferLength)
                {
                    byte* b = ( byte* )( void* )buffer ;
                    b = ( byte* )( ( ( short* )b ) + currentBufferNo * bufferLength );
                    IntPtr p = ( IntPtr )( void* )b;
                    try
                    {
                        // Subtracted before writing so the loop still advances if Write throws.
                        received -= bufferLength;
                        wavFile.Write(p, bufferLength);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler(e.Message);
                    }
                }
                else // write rest
                {
                    byte* b = ( byte* )( ( ( short* )( void* )buffer ) + currentBufferNo * bufferLength );
                    IntPtr p = ( IntPtr )( void* )b;
                    try
                    {
                        // A partial buffer ends the loop because received is set to zero below.
                        wavFile.Write(p, received);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler(e.Message);
                    }
                    received = 0;
                }
                // After a stop the buffer is not re-queued, so released buffers accumulate until
                // all five are free.
                if (recording)
                {
                    byte* b = ( byte* )( ( ( short* )( void* )buffer ) + currentBufferNo * bufferLength );
                    IntPtr p = ( IntPtr )( void* )b;
                    recorder.Record(p, wavFile.SamplingFrequency);
                    noOfFreeBuffers--;
                }
                currentBufferNo++;
                // Wraps around the ring of five buffers.
                if (currentBufferNo >= maxNoOfBuffers)
                    currentBufferNo = 0;
            }
            // Closing waits for every buffer to return, so data still held by the device is
            // written first.
            if (!recording && noOfFreeBuffers == maxNoOfBuffers && waitForRecordingStops)
                // whole file is written and record thread didn't stop yet
            {
                try
                {
                    // Cleared before Close so Recording reports false once the file is done, even
                    // if Close throws.
                    waitForRecordingStops = false;
                    wavFile.Close();
                    recordingEnded.Set();
                }
                catch(Exception e)
                {
                    ErrorHandler(e.Message);
                }
            }
        }


        /// <summary>
        /// Reconfiguration when channels or samplingFrequency has changed
        /// </summary>
        private void Reconfiguration()
        {
            // Replaces the device and reallocates the block because bufferLength depends on both
            // frequency and channels; setters reach this only when not recording, so no buffer is
            // held by the device.
            recorder.Receive -= new WaveIn.ReceiveEventHandler(NewSoundBuffer);
            recorder.Dispose();
            recorder = new WaveIn(wavFile.SamplingFrequency, wavFile.Channels, 2);
            recorder.Receive += new WaveIn.ReceiveEventHandler(NewSoundBuffer);
            bufferLength = wavFile.SamplingFrequency * (int)wavFile.Channels;
            Memory.GlobalFree(buffer);
            buffer = Memory.GlobalAlloc(0, bufferLength * maxNoOfBuffers * sizeof( System.Int16 )); 
        }





    }
}
