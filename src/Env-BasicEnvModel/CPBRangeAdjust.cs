using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Adjusts indexes for cpbData. This is required due to narrow band needs a dynamic index adjustment,
	/// 1/3-, 1/6- and 1/12-Octave does not need...
	/// </summary>
	public class CPBRangeAdjust : IDisposable
	{
		// Important dispose member
		protected bool disposed = false;

		// Inputs
		short[,] cpbInstInput;
		short[,] cpbLeqInput;

		// Outputs
		short[,] cpbInstOutput;
		short[,] cpbLeqOutput;
		
		// Properties
		public short[,] CpbInstInput { set { cpbInstInput = value; } }
		/// <summary>
		/// Each read allocates a fresh zeroed array, so ComputeInst writes into whatever array was
		/// handed out last. Values written before a read are not carried into the new array.
		/// </summary>
		public short[,] CpbInstOutput { get { cpbInstOutput = new short[1, noSpectralLines]; return cpbInstOutput; } }
		public short[,] CpbLeqInput { set { cpbLeqInput = value; } }
		public short[,] CpbLeqOutput { get { cpbLeqOutput = new short[1, noSpectralLines]; return cpbLeqOutput; } }

		// Parameter fields
		short noSpectralLines = 24;
		/// <summary>
		/// The defaults give 24 lines starting at index 17 until FrequencyRange overrides them.
		/// </summary>
		short firstFrequencyIndex = 17;

		short axisDescriptorFirstValue;
		short axisDescriptorCount;
		
		public CPBRangeAdjust()
		{
			// Initialize
			cpbInstOutput = new short[1, 36];
		}

		/// <summary>
		/// Command handler
		/// </summary>
		/// <param name="command"></param>
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.AxisDescriptor:
					AxisDescriptor axisDesc = (AxisDescriptor)data;
					axisDescriptorFirstValue = (short)axisDesc.FirstValue;
					axisDescriptorCount = (short)axisDesc.Count;
					break;
				case CommandType.Compute:
					// Instantaneous timer
					FrontendBase.Timers _timer = (FrontendBase.Timers)data;
					switch (_timer)
					{
						case FrontendBase.Timers.Timer2:
							ComputeInst();
							break;
						default:
							// ignore
							break;
					}
					// Averager timer
					switch (_timer)
					{
						case FrontendBase.Timers.Timer3:
							ComputeLeq();
							break;
						default:
							// ignore
							break;
					}

					break;
				case CommandType.Start:
				case CommandType.Stop:
				case CommandType.Reset:
				case CommandType.Continue:
				case CommandType.BackErase:
				case CommandType.BufferOverrun:
				case CommandType.None:
					break;
				default:
					throw new ArgumentOutOfRangeException("LeqAverager: Unknown command:" + command);
			}

		}

		/// <summary>
		/// Compute the instantanous values
		/// </summary>
		private void ComputeInst()
		{
			if (cpbInstInput != null)
				for (int i = 0; i < noSpectralLines; i++)
				{
					// The source column is shifted by the axis first value. For example, with
					// firstFrequencyIndex 17 and FirstValue 3, line 0 reads column 14. A negative
					// or too-large index throws.
					cpbInstOutput[0, i] = cpbInstInput[0, i + firstFrequencyIndex - axisDescriptorFirstValue];
				}
		}

		/// <summary>
		/// Compute the Leq values
		/// </summary>
		private void ComputeLeq()
		{
			if (cpbLeqInput != null)
				for (int i = 0; i < noSpectralLines; i++)
				{
					// Throws NullReferenceException if CpbLeqOutput has not been read since
					// construction.
					cpbLeqOutput[0, i] = cpbLeqInput[0, i + firstFrequencyIndex - axisDescriptorFirstValue];
				}
		}

		/// <summary>
		/// Set the frequency range
		/// </summary>
		/// <param name="bandwidth"></param>
		/// <param name="lowerIndex"></param>
		/// <param name="higherIndex"></param>
		public void FrequencyRange(CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
		{			
			firstFrequencyIndex = lowerIndex;
			// Both limits are inclusive. For example, 10..33 gives 24 lines. If higherIndex <
			// lowerIndex, the count is zero or negative and the loops copy nothing.
			noSpectralLines = (short)(higherIndex - lowerIndex + 1);
		}

		/// <summary>
		/// Optional destructor including a call to Dispose(false) that is itself calling the specialized
		/// termination code of derived classes through the overloaded Dispose(bool) method. For details see:
		/// http://msdn2.microsoft.com/en-US/library/s2ts2fb8.aspx
		/// </summary>
		~CPBRangeAdjust()
		{
			Dispose(false);
		}

		/// <summary>
		/// Optional overloading of Dispose() that is itself calling the overloaded Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			// Take call for other GC-Dispose-methods off the queue
			GC.SuppressFinalize(this);

			// Now call actual termination code itself
			Dispose(true);
		}

		/// <summary>
		/// Overridden dispose method that will be called from the regular Dispose() and the finalizer. For
		/// details see: http://msdn2.microsoft.com/de-de/library/b1yfkh5e.aspx 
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
						cpbInstInput = null;
						cpbLeqInput = null;
					}
					// Get rid of unmanaged resources...

					// Note disposing has been done
					disposed = true;
				}
			}
		}

	}
}
