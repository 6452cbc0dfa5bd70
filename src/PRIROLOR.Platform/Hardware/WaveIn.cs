/*
 * Records audio from a wave input device. The constructor opens a WaveInOut for input and starts a
 * background thread that blocks in Released. That thread raises Receive for each positive count,
 * and raises Error once and exits when the count turns negative. Dispose signals the thread,
 * disposes the device, then waits for the thread to set exitThread.
 */
using System;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.Platform.Hardware
{
	public class WaveIn : IDisposable
	{
		#region Constructors and Destructors
		public WaveIn(int samplingFrequency, SoundCardMode channels, int bytesPerSample)
		{
			exitThread = false;
			endThread = false;

			// The device opens before the thread starts, so an unsupported format throws here
			// without leaving a thread running.
			myInput = new WaveInOut(false, samplingFrequency, (int) channels, bytesPerSample);
            myThread = new Thread(ReceiveThread);
            myThread.Name = "<WaveIn>";
            myThread.Start();
		}


		~WaveIn()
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
			// Setting endThread first lets the receive loop stop after its current Released call.
			if (!disposed)
			{
				// cancell thread
				endThread = true;

				if (disposing)
				{
					// Dispose Input
					myInput.Dispose();
				}
				if (myThread != null)
				{
                    // Blocks until the receive thread has left its loop, checking every 500 ms,
                    // unless called on the receive thread itself.
                    while (exitThread == false && receiveThreadOwner != this)
                    {
                        Thread.Sleep(500);
                    }
				}
				disposed = true;
            }
		}

		/// <summary>
		/// Returns the negated native result of WaveInOut.NewBuffer; positive native codes that map
		/// to an error are thrown as exceptions instead.
		/// </summary>
		public int Record(IntPtr buffer, int samples)
		{
			return myInput.NewBuffer(buffer, samples);
		}

		public void StopRecording()
		{
			myInput.Stop();
        }
        
        
        private void OnReceived(int released, int received)
		{
			if (receive != null)
			{
				receive(this, new SoundCardEventArgs(released, received));
			}
		}

		private void OnError(Exception e)
		{
			if (error != null)
			{
				error(this, e);
			}
		}

		private void ReceiveThread()
		{
			// Thread-static, so only this thread sees itself as owner. Calling Dispose from a
			// Receive or Error handler then skips the wait loop instead of waiting on itself.
			receiveThreadOwner = this;
			int released = 0;
			while (released >= 0 && endThread == false)
			{
				int val;
				released = myInput.Released(true, out val);

				// After raising Error, the loop condition ends the thread on the same pass.
				if (released < 0)
				{
					OnError(new InvalidOperationException("Invalid device handle"));
				}

				if (released > 0)  // positive: buffer released, 0: noting, negative: error
				{
					OnReceived(released, val);
				}
			};
			// Only after this does a waiting Dispose return.
			exitThread = true;
		}
		#endregion

		#region Events
		public event ReceiveEventHandler Receive
        {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
            {
				receive += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
            {
				receive -= value;
			}
		}

		public event ErrorEventHandler Error
        {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
            {
				error += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
            {
				error -= value;
			}
		}

		public delegate void ReceiveEventHandler(object sender, SoundCardEventArgs args);
		public delegate void ErrorEventHandler(object sender, Exception e);
		#endregion

		#region Members
		protected bool disposed = false;
		ReceiveEventHandler receive;
		ErrorEventHandler error;
		WaveInOut myInput;
		Thread myThread;
		bool exitThread;
		bool endThread;
		[ThreadStatic]
		static WaveIn receiveThreadOwner;
		#endregion
	}
}
