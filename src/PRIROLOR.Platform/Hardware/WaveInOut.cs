using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Hardware
{
	/// <summary>
	/// Common wrapper used by WaveIn and WaveOut.
	/// </summary>
	public class WaveInOut : IDisposable
	{
		#region Constructors and Destructors
		/// <summary>
		/// Initializes the class providing a struct describing the format to use.
		/// </summary>
		/// <param name="asOutput">true for output (PLAY) and false for input (RECORD)</param>
		/// <param name="samplingFrequency">sampling frequency in Hz e.g. 44100 for CDs</param>
		/// <param name="channels">number of channels (1 for mono and 2 for stereo)</param>
		/// <param name="bytesPerSample">bytes per sample (8 bits == 1 byte)</param>
		/// <exception cref="InvalidOperationException">If the format is not supported by the card.</exception>
		public WaveInOut(bool asOutput, int samplingFrequency, int channels, int bytesPerSample)
		{
			// Query runs before Open so that an unsupported format surfaces as its mapped
			// exception, not just as a zero handle.
			Exception exp = ProduceException(Query(asOutput, samplingFrequency, channels, bytesPerSample));
			if (exp != null)
				throw exp;

			handle = Open(asOutput, samplingFrequency, channels, bytesPerSample);
			// A zero handle from Open is reported as InvalidHandle.
			if (handle == IntPtr.Zero)
			{
				throw ProduceException(ReturnCode.InvalidHandle);
			}
		}

		/// <summary>
		/// Initializes the class providing a struct describing the format to use.
		/// Normally WAVE_MAPPER will be used as audio device, use this if you want to access a specific one.
		/// </summary>
		/// <param name="asOutput">true for output (PLAY) and false for input (RECORD)</param>
		/// <param name="samplingFrequency">sampling frequency in Hz e.g. 44100 for CDs</param>
		/// <param name="channels">number of channels (1 for mono and 2 for stereo)</param>
		/// <param name="deviceId">the number of the audio device (0..DeviceCount - 1)</param>
		/// <param name="bytesPerSample">bytes per sample (8 bits == 1 byte)</param>
		/// <exception cref="InvalidOperationException">If the format is not supported by the card.</exception>
		public WaveInOut(bool asOutput, int samplingFrequency, int channels, int deviceId, int bytesPerSample)
		{
			Exception exp = ProduceException(QueryDevice(asOutput, samplingFrequency, channels, deviceId, bytesPerSample));
			if (exp != null)
				throw exp;

			handle = OpenDevice(asOutput, samplingFrequency, channels, deviceId);
			if (handle == IntPtr.Zero)
			{
				throw ProduceException(ReturnCode.InvalidHandle);
			}
		}

		~WaveInOut()
		{
			Dispose(false);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Implements IDisposable.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Disposes the instance canceling all ongoing Play or Record activities.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The lock and the disposed flag make Close run at most once per handle. Zeroing the
			// handle makes NewBuffer and Stop throw afterwards, and makes Released return -1.
			lock (this)
			{
				if (!disposed)
				{
					if(handle != IntPtr.Zero)
					{
						Close(handle);
						handle = IntPtr.Zero;
					}

					disposed = true;
				}
			}
		}

		/// <summary>
		/// Provides a new buffer of Audio Data to the Audio-Device, no matter if its output or input.
		/// If it is output, the audio data will be played, if it is input, the data will be recorded
		/// </summary>
		/// <param name="buffer">char (IntPtr) pointing at the buffer</param>
		/// <param name="samples">size of the buffer in samples</param>
		/// <returns>Size of the buffer being within the queue.</returns>
		/// <exception cref="InvalidOperationException">If the function fails in any way.</exception>
		public int NewBuffer(IntPtr buffer, int samples)
		{
			if (handle == IntPtr.Zero)
			{
				throw ProduceException(ReturnCode.InvalidHandle);
			}

			int val = NewBuffer(handle, buffer, samples);
			// The native result is either a positive ReturnCode error or a negated queue size. For
			// example, -4096 is returned as 4096. A positive code with no mapping is not thrown,
			// so the caller receives it negated.
			if (val > 0)
			{
				Exception exp = ProduceException((ReturnCode)val);
				if(exp != null)
					throw exp;
			}

			return -val;
		}

		/// <summary>
		/// Stops pending IO and sets all buffers as done.
		/// </summary>
		public void Stop()
		{
			if(handle == IntPtr.Zero)
			{
				throw ProduceException(ReturnCode.InvalidHandle);
			}

			Exception exp = ProduceException(Stop(handle));
			if(exp != null)
				throw exp;
		}

		/// <summary>
		/// Sees if there are any queue that are done already. 
		/// </summary>
		/// <param name="wait">queries if the current thread should be blocked until at least one buffer has been finished</param>
		/// <returns>Size of the buffer being within the queue.</returns>
		public int Released(bool wait, out int receivedSamples)
		{
			// No exception here. A zero handle yields -1 with no samples so polling threads can
			// leave their loops.
			if (handle == IntPtr.Zero)
			{
				receivedSamples = 0;
				return -1;
			}
			return Released(handle, wait, out receivedSamples);
		}
		#endregion

		#region P/Invoke..
		// See Win32-API headers for more information about most of these functions
		const String dllName = "SoundCardWin32.dll";

		/// <summary>
		/// Every entry point is resolved by name from dllName on first call. A missing library
		/// throws there, which the IsFormatSupported catch blocks turn into false.
		/// </summary>
		[DllImport(dllName)]
		static extern ReturnCode Query(bool asOutput, int samplingFrequency, int channels, int bytesPerSample);
		[DllImport(dllName)]
		static extern ReturnCode QueryDevice(bool asOutput, int samplingFrequency, int channels, int deviceId, int bytesPerSample);
		[DllImport(dllName)]
		static extern IntPtr Open(bool asOutput, int samplingFrequency, int channels, int bytesPerSample);
		[DllImport(dllName)]
		static extern IntPtr OpenDevice(bool asOutput, int samplingFrequency, int channels, int deviceId);
		[DllImport(dllName)]
		static extern int NewBuffer(IntPtr handle, IntPtr buffer, int samples);
		[DllImport(dllName)]
		static extern ReturnCode Stop(IntPtr handle);
		[DllImport(dllName)]
		static extern int Released(IntPtr handle, bool wait, out int receivedSamples);
		[DllImport(dllName)]
		static extern void Close(IntPtr handle);
        #endregion
        #region Enums
		// internally used Return codes
        private enum ReturnCode
		{
			/// <summary>
			/// Values must match the codes returned by the native library; ProduceException maps
			/// each of them.
			/// </summary>
			Ok = 0,
			
			BadDeviceId		= 2, 
			AlreadyAllocated= 4, 
			InvalidHandle	= 5, 
			NoDriver		= 6, 
			NoMemory		= 7, 
			NotSupported	= 8, 

			FormatNotSupported = 32,
			/// <summary>
			/// Implicitly 33; HeaderNotPrepared is 34 and Synchronous is 35.
			/// </summary>
			StillPlaying,
			HeaderNotPrepared,
			Synchronous
		};
        #endregion
		#region Protected Members
		protected bool disposed = false;
		#endregion
		#region Private Members
		// handle of the wave device
		IntPtr handle;
		#endregion


		#region Static Methods
		/// <summary>
		/// Determines if a certain format is supported by the default device (test may fail on servers)
		/// </summary>
		/// <param name="asOutput">true for output (PLAY) and false for input (RECORD)</param>
		/// <param name="samplingFrequency">sampling frequency in Hz e.g. 44100 for CDs</param>
		/// <param name="channels">number of channels (1 for mono and 2 for stereo)</param>
		/// <param name="bytesPerSample">bytes per sample (8 bits == 1 byte)</param>
		/// <returns>true, if the format is supported, otherwiese false.</returns>
		public static bool IsFormatSupported(bool asOutput, int samplingFrequency, int channels, int bytesPerSample)
		{
			// Query alone is not trusted: the device is also opened and, for output, a test buffer
			// is queued. Any exception counts as unsupported.
			IntPtr tempHandle;

			try
			{
				if (Query(asOutput, samplingFrequency, channels, bytesPerSample) != ReturnCode.Ok)
					return false;

				tempHandle = Open(asOutput, samplingFrequency, channels, bytesPerSample);
				if(tempHandle == IntPtr.Zero)
					return false;
			}
			catch (Exception)
			{
				return false;
			}

			bool val = true;
			if (asOutput)
				val = CheckPlay(tempHandle);
			
			// Reached only with an open handle. CheckPlay catches its own exceptions, so the
			// temporary handle is always closed here.
			Close(tempHandle);
			return val;
		}

		/// <summary>
		/// Determines if a certain format is supported by a device (test may fail on servers)
		/// </summary>
		/// <param name="asOutput">true for output (PLAY) and false for input (RECORD)</param>
		/// <param name="samplingFrequency">sampling frequency in Hz e.g. 44100 for CDs</param>
		/// <param name="channels">number of channels (1 for mono and 2 for stereo)</param>
		/// <param name="deviceId">the number of the audio device 0..DeviceCount - 1</param>
		/// <param name="bytesPerSample">bytes per sample (8 bits == 1 byte)</param>
		/// <returns>true, if the format is supported, otherwiese false.</returns>
		public static bool IsFormatSupported(bool asOutput, int samplingFrequency, int channels, int deviceId, int bytesPerSample)
		{
			IntPtr tempHandle;

			try
			{
				if (QueryDevice(asOutput, samplingFrequency, channels, deviceId, bytesPerSample) != ReturnCode.Ok)
					return false;

				tempHandle = OpenDevice(asOutput, samplingFrequency, channels, deviceId);
				if(tempHandle == IntPtr.Zero)
					return false;
			}
			catch (Exception)
			{
				return false;
			}

			bool val = true;
			if (asOutput)
				val = CheckPlay(tempHandle);
			
			Close(tempHandle);
			return val;
		}

		/// <summary>
		/// Queues 50 samples of zeroed data. 100 shorts cover 50 stereo 16-bit samples (50 × 2
		/// channels × 2 bytes = 200 bytes).
		/// </summary>
		static unsafe bool CheckPlay(IntPtr tempHandle)
		{
			short[] test = new short[100];
			try
			{
				fixed(short* tp = test)
				{
					int ret = NewBuffer(tempHandle, new IntPtr(tp), 50);
					// Success is a negative result, the negated queue size. Zero and positive
					// error codes both count as failure.
					if (ret >= 0)
						return false;
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns rather than throws so callers can test for null. Ok and any unlisted code both
		/// give null.
		/// </summary>
		private Exception ProduceException(ReturnCode returnCode)
		{
			switch (returnCode)
			{
				case ReturnCode.Ok					: return null;
				case ReturnCode.BadDeviceId			: return new ArgumentOutOfRangeException("deviceId");
				case ReturnCode.AlreadyAllocated	: return new InvalidOperationException("Device already allocated");
				case ReturnCode.InvalidHandle		: return new InvalidOperationException("Invalid device handle");
				case ReturnCode.NoDriver			: return new InvalidOperationException("No device driver present");
				case ReturnCode.NoMemory			: return new OutOfMemoryException();
				case ReturnCode.NotSupported		: return new NotSupportedException();
				case ReturnCode.FormatNotSupported	: return new ArgumentException("Requested format is not supported");
				case ReturnCode.StillPlaying		: return new InvalidOperationException("Device is still playing");
				case ReturnCode.HeaderNotPrepared	: return new InvalidOperationException("Header not prepared");
				case ReturnCode.Synchronous			: return new InvalidOperationException("Device is synchronous");
			}

			return null;
		}
		#endregion
	}
}
