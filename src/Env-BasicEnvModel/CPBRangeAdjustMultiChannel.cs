using System;
using PRIROLOR.Platform.Data;                   // DataConduit among others

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// CPBRangeAdjust multiple input-/output pairs
	/// </summary>
	public class CPBRangeAdjustMultiChannel : IDisposable
	{
		// Important dispose member
		private bool disposed = false;

		/// <summary>
		/// Number of channels in multi channel frontend object
		/// </summary>
		int numberOfChannels;

		/// <summary>
		/// Enabled vector for each frontend channel
		/// </summary>
		private bool[] enabled;

		/// <summary>
		/// Single channel instant values and Leq averagers
		/// </summary>
		private CPBRangeAdjust[] cpbRangeAdjust;

		// Outputs
		short[][,] cpbInstOutput;
		short[][,] cpbLeqOutput;

		// Properties
		public short[][,] CpbInstInput { set { for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++) cpbRangeAdjust[channelIndex].CpbInstInput = value[channelIndex]; } }
		/// <summary>
		/// Each read rebuilds every channel's output, including disabled ones, through their
		/// allocating getters.
		/// </summary>
		public short[][,] CpbInstOutput { get { for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++) cpbInstOutput[channelIndex] = cpbRangeAdjust[channelIndex].CpbInstOutput; return cpbInstOutput; } }
		public short[][,] CpbLeqInput { set { for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++) cpbRangeAdjust[channelIndex].CpbLeqInput = value[channelIndex]; } }
		public short[][,] CpbLeqOutput { get { for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++) cpbLeqOutput[channelIndex] = cpbRangeAdjust[channelIndex].CpbLeqOutput; return cpbLeqOutput; } }

		/// <summary>
		/// Create n cpbRangeAdjust objects
		/// </summary>
		/// <param name="numberOfChannels">Number of CPBRangeAdjust objects to create</param>
		public CPBRangeAdjustMultiChannel(int numberOfChannels)
		{
			this.numberOfChannels = numberOfChannels;
			enabled = new bool[numberOfChannels];
			cpbRangeAdjust = new CPBRangeAdjust[numberOfChannels];

			for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++)
			{
				cpbRangeAdjust[channelIndex] = new CPBRangeAdjust();
				enabled[channelIndex] = false;
			}

			cpbInstOutput = new short[numberOfChannels][,];
			cpbLeqOutput = new short[numberOfChannels][,];
		}

		/// <summary>
		/// Send a command to all cpbRangeAdjust objects
		/// </summary>
		/// <param name="command">Command</param>
		/// <remarks>
		///	The packages below is to place a commands to each of the single channel CPBRangeAdjust
		///	Readers before we do anything
		///	</remarks>
		public void CommandHandler(CommandType command, object data)
		{
			for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++)
			{
				// The axis setup reaches disabled channels too, so their index offset is already
				// correct when they are enabled later.
				if (enabled[channelIndex]
					|| command == CommandType.AxisDescriptor
				   )
				{
					cpbRangeAdjust[channelIndex].CommandHandler(command, data);
				}
			}
		}

		public void EnableChannel(bool[] enable)
		{
			// Update own enable buffer
			enabled = (bool[])enable.Clone();
		}

		/// <summary>
		/// Set the frequency range
		/// </summary>
		/// <param name="bandwidth"></param>
		/// <param name="lowerIndex"></param>
		/// <param name="higherIndex"></param>
		public void FrequencyRange(CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
		{
			// CPBRangeAdjust object
			for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++)
			{
				// The range is applied to every channel, enabled or not.
				cpbRangeAdjust[channelIndex].FrequencyRange(bandwidth, lowerIndex, higherIndex);
			}

		}
		
		/// <summary>
		/// Optional destructor including a call to Dispose(false) that is itself calling the specialized
		/// termination code of derived classes through the overloaded Dispose(bool) method. For details see:
		/// http://msdn2.microsoft.com/en-US/library/s2ts2fb8.aspx
		/// </summary>
		~CPBRangeAdjustMultiChannel()
		{
			// Simply call Dispose(false) from Finalize to perform CleanUp tasks
			Dispose(false);
		}
		
		/// <summary>
		/// Optional overloading of Dispose() that is itself calling the overloaded Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			// Take call for other GC-Dispose-methods off the queue
			GC.SuppressFinalize( this );

			// Now call actual termination code itself
			Dispose(true);
		}

		/// <summary>
		/// Overridden dispose method that will be called from the regular Dispose() and the finalizer. For
		/// details see: http://msdn.microsoft.com/de-de/library/b1yfkh5e.aspx 
		/// </summary>
		/// <param name="disposing">
		/// Pass true if Dispose-method from IDispose interface was called, pass false if this method is
		/// called from inside the finalizer (other references might not exist any more due rule of thumb 1)  
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{

						// Get rid of managed resources, call Dispose on member variables...
						
						// Dispose our cpbRangeAdjust objects - make sure we reduce instead of increase references to any shared objects this way

						for (int channelIndex = 0; channelIndex < numberOfChannels; channelIndex++)
						{
							// This assumes the enabled array is at least numberOfChannels long,
							// which holds unless EnableChannel was given a shorter array.
							enabled[channelIndex] = false; // will no longer store
							cpbRangeAdjust[channelIndex].Dispose();
							cpbRangeAdjust[channelIndex] = null;
						}

						// We own cpbRangeAdjust array
						cpbRangeAdjust = null;

					}
					// Get rid of unmanaged resources...

					// Note disposing has been done
					disposed = true;
				}
			}
		}
	}
}
