namespace PRIROLOR.Platform.SignalAnalysis
{
	using System;
	using System.Linq;
	using PRIROLOR.Platform;
	using PRIROLOR.Platform.Data;

	/// <summary>
	/// The FIRState class represents the state used by a FIR filter of any type. It
	/// initializes the state structure used internally by IPP. 
	/// </summary>
	/// <remarks>
	/// The FIRState class can be used both for arbitrary filters and multi-rate 
	/// filters. This is done by using either of the two constructors implemented.
	/// 
	/// FIRState should be used in calls to FIR and FIRMR. Note that the FIRState
	/// class is heavily tied to IPP MKL. See the IPP MKL documentation for more 
	/// information.
	/// </remarks>
	public class FIRState : IDisposable
	{
		/// <summary>
		/// Dispose has been called.
		/// </summary>
		protected bool disposed;

		/// <summary>
		/// Internal state structure of the filter.
		/// </summary>
		public IntPtr state;

		/// <summary>
		/// Type of taps and delay line.
		/// </summary>
		private DataType dataType;

		/// <summary>
		/// FIRState constructor for arbitrary FIR filters. This constructor fits between
		/// the other constructor to allow for easy changing of arbitrary to multi-rat in
		/// real time applications.
		/// </summary>
		/// <param name="filterInputType">The DataType of the input signal.</param>
		/// <param name="filterOutputType">The DataType of the output signal.</param>
		/// <param name="taps">Filter taps as float values.</param>
		/// <param name="delayLine">Previous history of the filtered signal as float values.</param>
		/// <remarks>
		/// This constructor handles the assignment of values to the FIRState properties, but
		/// it also initializes the state structure by allocating space and specifying the 
		/// delay line history of the filter through an IPP MKL native function.
		/// 
		/// Note that an arbitrary FIR filter must have an amount of taps that is equal to the 
		/// length of the delay line. 
		/// </remarks>
		public FIRState(DataType filterInputType, DataType filterOutputType, float[] taps, float[] delayLine)
		{

			// Start out with a empty pointer as state.
			state = IntPtr.Zero;

			// Support both Float and Short arbitrary filters.
			if (filterInputType == DataType.Float && filterOutputType == DataType.Float)
			{
				// Recorded so Dispose picks the matching native free; Dispose treats every type
				// other than Float as 16s.
				dataType = filterInputType;
				int num_taps = taps.Length;
				int status;
				// The native call writes the new state through the ref argument. A nonzero status
				// is reported, not thrown, so the object is still constructed, and Dispose frees
				// only a non-zero state.
				status = Factory.FunctionsImpl.FIRInitAlloc_32f(ref state, taps, num_taps, delayLine);
				if (status != 0)
				{
					string text = "Could not create float arbitrary FIR state structure";
					SignalAnalysis.Factory.FunctionsImpl.ReportError(text, status);
					return;
				}
			}
			else if (filterInputType == DataType.Short && filterOutputType == DataType.Short)
			{
				int num_taps = taps.Length;
				int status;
				// Taps and delay line stay float arrays here; only the native state is 16s.
				status = Factory.FunctionsImpl.FIRInitAlloc_16s(ref state, taps, num_taps, delayLine);
				if (status != 0)
				{
					String text = "Could not create float arbitrary FIR state structure";
					Factory.FunctionsImpl.ReportError(text, status);
					return;
				}
			}
			else
			{
				// Mixed types, such as Float input with Short output, end up here as well.
				throw new NotImplementedException("FIRState ctor cannot handle other DataType's than Float. FilterInputType was " + filterInputType.ToString()
					+ ", FilterOutputType was " + filterOutputType.ToString());
			}


		}

		/// <summary>
		/// FIRState constructor for multi-rate FIR filters. 
		/// </summary>
		/// <param name="filterInputType">The filter input DataType.</param>
		/// <param name="filterOutputType">The filter output DataType.</param>
		/// <param name="taps">The filter taps as float values.</param>
		/// <param name="upFactor">The amount the input signal should be up sampled by.</param>
		/// <param name="upPhase">The desired up sample phase. Defines where to begin inserting the sample in a burst.</param>
		/// <param name="downFactor">The amount the input signal should be down sampled by.</param>
		/// <param name="downPhase">The desired down sample phase. Defines where to begin taking the sample.</param>
		/// <param name="delayLine">The previous history of the filtered signal.</param>
		/// <remarks>
		/// This constructor handles assigning the given values to the FIRState properties, but also
		/// initializes the state structure of the filter.
		/// 
		/// Note that a multi-rate filter must have an amount of taps, that is equal to
		/// taps / LCM(upFactor, downFactor). This is to ensure the least amount of calculations.
		/// </remarks>
		public FIRState(DataType filterInputType, DataType filterOutputType, float[] taps, int upFactor, int upPhase, int downFactor, int downPhase, float[] delayLine)
		{
			// Start out with a empty pointer as state.
			state = IntPtr.Zero;

			// Only support float for now, as that is what the IPP MKL library supports. Also no short multi-rate methods exist. 
			if (filterInputType == DataType.Float && filterOutputType == DataType.Float)
			{
				dataType = filterInputType;

				int num_taps = taps.Length;

				int status;
				// Factors and phases go to the native init without any check here; taps.Length is
				// passed as the tap count.
				status = Factory.FunctionsImpl.FIRMRInitAlloc_32f(ref state, taps, num_taps, upFactor, upPhase, downFactor, downPhase, delayLine);
				if (status != 0)
				{
					String text = "Could not create float arbitrary FIR state structure";
					Factory.FunctionsImpl.ReportError(text, status);
					return;
				}
			}
			else
			{
				// Short input, accepted for arbitrary filters, is rejected for multi-rate filters.
				throw new NotImplementedException("FIRState ctor cannot handle other DataType's than Float. FilterInputType was " + filterInputType.ToString()
					+ ", FilterOutputType was " + filterOutputType.ToString());
			}
		}

		/// <summary>
		/// Destructor for the FIRState.
		/// </summary>
		~FIRState()
		{
			Dispose(false);
		}

		/// <summary>
		/// Disposes the state structure of the filter.
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed before the free, so it stays suppressed even if freeing
			// reports an error.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Dispose the content of the instance.
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing)
		{
			// The lock makes concurrent Dispose calls run one at a time, so the native free
			// happens at most once.
			lock (this)
			{
				// Calls after the first are no-ops.
				if (!disposed)
				{
					if (disposing || state != IntPtr.Zero)
					{
						if (dataType == DataType.Float)
						{
							// A zero pointer, for example from a constructor that never allocated,
							// is skipped.
							if (state.ToPointer() != (void*)0)
							{
								int status = Factory.FunctionsImpl.FIRFree_32f(state);
								if (status != 0)
								{
									String text = "There was an error when freeing an FIR state structure of type Float";
									Factory.FunctionsImpl.ReportError(text, status);
								}
								// Cleared even when the free reported an error, so no later call
								// frees the same block twice.
								state = IntPtr.Zero;
							}
						}
						else
						{
							if (state.ToPointer() != (void*)0)
							{
								int status = Factory.FunctionsImpl.FIRFree_16s(state);
								if (status != 0)
								{
									String text = "There was an error when freeing an FIR state structure of type Float";
									Factory.FunctionsImpl.ReportError(text, status);
								}
								state = IntPtr.Zero;
							}
						}
					}
				}

				// Set whether or not disposing was true, so every later call returns at once.
				disposed = true;
			}
		}
	}

	/// <summary>
	/// Internal delegate used to access IPP MKL added method.
	/// </summary>
	/// <param name="pSource1">Pointer to the first input signal.</param>
	/// <param name="pSource2">Pointer to the second input signal.</param>
	/// <param name="pDest">Pointer to space for the result.</param>
	/// <param name="length">Length of inputs.</param>
	/// <returns>Return code from IPP implementation.</returns>
	internal delegate int AddDelegate(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length);


	/// <summary>
	/// Internal delegate used to access IPP MKL FIR methods.
	/// </summary>
	/// <param name="pSource">Pointer to input signal.</param>
	/// <param name="pDest">Pointer to space for filtered signal.</param>
	/// <param name="rank">Length of input signal.</param>
	/// <param name="length">Length of output signal.</param>
	/// <param name="state">Structure containing state information for FIR filters.</param>
	/// <returns>Return code from IPP implementation.</returns>
	internal delegate int FIRDelegate(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state);
}
