using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Hardware
{
	/// <summary>
	/// Plays through a WaveInOut opened for output. Each queued buffer gets a queue entry holding
	/// its handle and sample count in FIFO order, and a background thread frees them as the driver
	/// reports samples played.
	/// </summary>
	public class WaveOut : IDisposable
	{
		#region Static Methods
		/// <summary>
		/// Determines if a certain format is supported.
		/// </summary>
		/// <param name="samplingFrequency">sampling frequency in Hz e.g. 44100 for CDs</param>
		/// <param name="channels">number of channels (1 for mono and 2 for stereo)</param>
		/// <param name="bytesPerSample">bytes per sample (8 bits == 1 byte)</param>
		/// <returns>true, if the format is supported, otherwiese false.</returns>
		public static bool IsSupported(int samplingFrequency, SoundCardMode channels, int bytesPerSample)
		{
			return WaveInOut.IsFormatSupported(true, samplingFrequency, (int) channels, bytesPerSample);
		}
		#endregion

		#region Constructors and Destructors
		/// <summary>
		/// Initializes the class providing a struct describing the format to use.
		/// </summary>
		/// <param name="samplingFrequency">sampling frequency in Hz e.g. 44100 for CDs</param>
		/// <param name="channels">number of channels (1 for mono and 2 for stereo)</param>
		/// <param name="bytesPerSample">bytes per sample (8 bits == 1 byte)</param>
		/// <exception cref="InvalidOperationException">If the format is not supported by the card.</exception>
		public WaveOut(int samplingFrequency, SoundCardMode channels, int bytesPerSample)
		{
			// Shared handle used for every caller-owned IntPtr buffer. Those entries never free
			// it; only Dispose does, once.
			queueHandle = GCHandle.Alloc(gcHandles);
			mode = channels;
			myOutput = new WaveInOut(true, samplingFrequency, (int) channels, bytesPerSample);
            myThread = new Thread(FinishedThread);
            myThread.Name = "<WaveOut>";
            myThread.Start();
		}

		~WaveOut()
		{
			Dispose(false);
		}
		#endregion

		#region Methods
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						// Dispose Output
						myOutput.Dispose();
					}
					// Unpin Pinned Objects
					lock (gcHandles)
					{
						while (gcHandles.Count > 0)
						{
							GCHandleDescriptor ghd = gcHandles.Dequeue();
							// Entries from Play(IntPtr, int) share queueHandle. It is skipped here
							// and freed once after the loop.
							if(!ghd.GCHandle.Equals(queueHandle))
								ghd.GCHandle.Free();
						}

						queueHandle.Free();
					}

					disposed = true;
				}
			}
		}

		public int Play(IntPtr buffer, int samples)
		{
			lock (gcHandles)
			{
				// The caller keeps ownership of an IntPtr buffer. The entry exists only so its
				// sample count stays in the release accounting.
				gcHandles.Enqueue(new GCHandleDescriptor(queueHandle, samples));
			}
			return myOutput.NewBuffer(buffer, samples);
		}

		/// <summary>
		/// Plays a certain sample array by making it fixed and enqueing it within the wave device.
		/// </summary>
		/// <param name="buffer">the fixed buffer to play</param>
		/// <param name="samples">the number of (stereo or mono) samples within the buffer</param>
		public int Play(short[] buffer, int samples)
		{
			return Play(buffer, samples, 0);
		}

		/// <summary>
		/// Plays a certain sample array by making it fixed and enqueing it within the wave device.
		/// The number of samples are given as buffer.Length or buffer.Length / 2, dependant on SoundMode.
		/// </summary>
		/// <param name="buffer">the fixed buffer to play</param>
		public int Play(short[] buffer)
		{
			// Stereo takes two shorts per sample, so 4410 shorts give 2205 samples.
			if (mode == SoundCardMode.Mono)
				return Play(buffer, buffer.Length, 0);
			else
				return Play(buffer, buffer.Length / 2, 0);
		}

		/// <summary>
		/// Plays a certain sample array by making it fixed and enqueing it within the wave device.
		/// </summary>
		/// <param name="buffer">the fixed buffer to play</param>
		public int Play(ArraySegment<short> buffer)
		{
			if (mode == SoundCardMode.Mono)
				return Play(buffer.Array, buffer.Count, buffer.Offset);
			else
				return Play(buffer.Array, buffer.Count / 2, buffer.Offset);
		}


		/// <summary>
		/// Plays a certain sample array by making it fixed and enqueing it within the wave device.
		/// </summary>
		/// <param name="buffer">the fixed buffer to play</param>
		/// <param name="samples">the number of (stereo or mono) samples within the buffer</param>
		/// <param name="offset">the offset of the passed buffer in samples.</param>
		public int Play(short[] buffer, int samples, int offset)
		{
			GCHandle gch = GCHandle.Alloc(buffer, GCHandleType.Pinned);

			lock (gcHandles)
			{
				// Enqueued before NewBuffer so the release thread cannot see samples released
				// before their entry exists.
				gcHandles.Enqueue(new GCHandleDescriptor(gch, samples));
			}

			// offset counts shorts, at 2 bytes each. For example, offset 100 starts 200 bytes into
			// the array.
			IntPtr ptr = new IntPtr(gch.AddrOfPinnedObject().ToInt64() + (offset * 2));
			return myOutput.NewBuffer(ptr, samples);
		}

		/// <summary>
		/// See WaveInOut.Stop.
		/// </summary>
		public void StopPlaying()
		{
			myOutput.Stop();
		}


		private void OnFinished(int released)
		{
			// Copied to a local so a concurrent remove between the check and the call cannot leave
			// a null delegate.
			FinishedEventHandler finish = finished;

			if (finish != null)
			{
				finish(this, new SoundCardEventArgs(released, 0));
			}
		}

		private void FinishedThread()
		{
			int released, val;

			// this thread: normal priority
			IntPtr thread = new IntPtr(PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId());
            // Zero is normal priority. If setting it fails, this thread throws before entering the
            // loop.
            int priority = 0; // ie: THREAD_PRIORITY_NORMAL
            if (PRIROLOR.Platform.Utility.Win32.Thread.SetThreadPriority(thread, priority) == 0)
            {
                throw new InvalidOperationException(String.Format("Scheduler priority: {0} could not be set - error code: 0x{1:x8}; {2}", priority, Marshal.GetLastWin32Error(), PRIROLOR.Platform.Utility.Win32.Error.GetFormatMessage(Marshal.GetLastWin32Error())));
            }

			do
			{
				released = myOutput.Released(true, out val);

				// After Dispose has emptied and freed the queue, released samples are no longer
				// matched against it.
				if (released > 0 && !disposed)
				{
					int released_tmp = released;

					// clear them
					lock (gcHandles)
					{
						// Released samples are consumed front to back. With entries of 100 and 100
						// and 150 released, the first is freed and the head drops to 50.
						while (gcHandles.Count > 0 && gcHandles.Peek().Count <= released_tmp)
						{
							GCHandleDescriptor ghd = gcHandles.Dequeue();
							if(!ghd.GCHandle.Equals(queueHandle))
								ghd.GCHandle.Free();
							released_tmp -= ghd.Count;
						}
						if (gcHandles.Count > 0 && released_tmp > 0)
						{
							GCHandleDescriptor ghd = gcHandles.Peek();
							ghd.Count -= released_tmp;
						}
					}

					OnFinished(released);
				}
			} while (released > 0 && !disposed);
		}
		#endregion

		#region Events
		public event FinishedEventHandler Finished
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				finished += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				finished -= value;
			}
		}

		public delegate void FinishedEventHandler(object sender, SoundCardEventArgs args);
		#endregion

		#region Structures
		/// <summary>
		/// Count is the number of samples of that buffer not yet reported played. It is changed
		/// only under the gcHandles lock.
		/// </summary>
		private class GCHandleDescriptor
		{
			public GCHandleDescriptor(GCHandle gcHandle, int count)
			{
				this.count = count;
				handle = gcHandle;
			}

			public GCHandle GCHandle
			{
				get	{ return handle; }
			}

			public int Count
			{
				get { return count; }
				set { count = value; }
			}

			GCHandle handle;
			int count;
		}
		#endregion

		#region Members
		protected bool disposed = false;
		FinishedEventHandler finished;
		WaveInOut myOutput;
		Thread myThread;
		SoundCardMode mode;

		System.Collections.Generic.Queue<GCHandleDescriptor> gcHandles = new System.Collections.Generic.Queue<GCHandleDescriptor>();
		GCHandle queueHandle;
		#endregion
	}
}
