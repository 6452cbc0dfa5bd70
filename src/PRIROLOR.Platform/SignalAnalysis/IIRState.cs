namespace PRIROLOR.Platform.SignalAnalysis
{
	using System;
	using System.Linq;
	using PRIROLOR.Platform;
	using PRIROLOR.Platform.Data;

	/// <summary>
	/// This class represents the state of an IIR filter.
	/// </summary>
	/// <remarks>
	/// The IIRState class is used to represent the state of IIR filters. It
	/// handles both BiQuad and Standard IIR filters and both floating and short
	/// precision filters. 
	/// 
	/// IIRState could be used in signal processing routines, but has been
	/// left out as the whole concept revolves around the IPP MKL library.
	/// 
	/// Note that most of the documentation behind tap and delay line handling comes from IPP 5.3,
	/// as any news version of the filter functions is non-existant. It also appearing that the newer
	/// IPP MKL library is missing these functions too, which means that they should work. 
	/// See the IPP 5.3 source documentation for more information.
	/// </remarks>
	public class IIRState : IDisposable
	{
		/// <summary>
		/// Dispose has been called.
		/// </summary>
		protected bool disposed;

		/// <summary>
		/// The state structure of the IIR filter.
		/// </summary>
		public IntPtr state;

		/// <summary>
		/// Holds the type of data used by the filter.
		/// </summary>
		private DataType dataType;

		/// <summary>
		/// IIRState constructor. This handles both short and floating precision filters.
		/// </summary>
		/// <param name="filterInputType">Data type for input signal.</param>
		/// <param name="filterOutputType">Data type for output signal.</param>
		/// <param name="biQuad">Use BiQuad filter approach instead.</param>
		/// <param name="taps">Filter taps.</param>
		/// <param name="delayLine">Previous history of the filtered signal.</param>
		/// <remarks>
		/// This constructor handles two methods of IIR filtering. A normal 
		/// "transposed direct form II" filter, or a BiQuad filter. As they
		/// differentiate in terms of treatment of the taps and delay line,
		/// these filters are handled differently.
		/// 
		/// Standard IIR filters require that the length of the delay line is one
		/// less than the amount of taps. They also required that the taps specified
		/// are the numerators of the filter. Internally the function handles the reversing
		/// of the filter to "directForm II" style.
		/// 
		/// BiQuad filters will (if doing the reference from IPP 5.3) accept 
		/// an amount of taps divisible by six, a delay line with an amount of
		/// elements of twice the amount of sections. You still provide the numerator
		/// taps, but then the denominator taps. 
		/// 
		/// Note: now that the library is based on MKL, the third order taps are set to zero.
		/// </remarks>
		public IIRState(DataType filterInputType, DataType filterOutputType, bool biQuad, float[] taps, float[] delayLine)
		{
			// Start out with a empty pointer as state.
			state = IntPtr.Zero;

			// Support both Short and Float implementations.
			if (filterInputType == DataType.Float && filterOutputType == DataType.Float)
			{
				// Recorded so Dispose picks the matching native free.
				dataType = filterInputType;

				// BiQuad IIR filter
				if (biQuad == true)
				{
					// Each section takes six taps, three numerator then three denominator. Integer
					// division drops a remainder: 14 taps give 2 sections, and the last 2 taps are
					// ignored.
					int sections = taps.Length / 6;

					// Make sure that the first order numerator taps of every section are the second order numerator taps (to match new IPP implementation in MKL)
					for (int i = 0; i < sections; i++)
					{
						// This rewrites the caller's taps array in place. Leading zero numerators
						// are shifted out, so [0,0,3] becomes [3,0,0] and [0,2,3] becomes [2,3,0].
						// A nonzero first tap leaves the section unchanged, and the denominator
						// taps are never touched.
						if(taps[i*6] == 0.0f && taps[(i*6)+1] == 0.0f)
						{
							taps[i*6] = taps[(i*6)+2];
							taps[(i*6)+1] = 0.0f;
							taps[(i*6)+2] = 0.0f;
						}
						else if(taps[i*6] == 0.0f)
						{
							taps[i*6] = taps[(i*6)+1];
							taps[(i*6)+1] = taps[(i*6)+2];
							taps[(i*6)+2] = 0.0f;
						}
					}

					int status;
					// The section count, not the tap count, is passed.
					status = Factory.FunctionsImpl.IIRInitAlloc_BiQuad_32f(ref state, taps, sections, delayLine);
					if (status != 0)
					{
						String text = "Could not create float BiQuad IIR state structure";
						SignalAnalysis.Factory.FunctionsImpl.ReportError(text, status);
						return;
					}					
				}
				else
				{
					// Integer division: 8 taps give order 3, and 7 taps also give order 3.
					int order = (taps.Length - 1) / 2;
					int status;
					status = Factory.FunctionsImpl.IIRInitAlloc_32f(ref state, taps, order, delayLine);
					if (status != 0)
					{
						String text = "Could not create float arbitrary IIR state structure";
						SignalAnalysis.Factory.FunctionsImpl.ReportError(text, status);
						return;
					}
				}
			}
			else if (filterInputType == DataType.Short && filterOutputType == DataType.Short)
			{
				dataType = filterInputType;

				// Only Bi-Quad supported
				if (biQuad == true)
				{
					// Same six-tap sections and in-place numerator shift as the float branch.
					int sections = taps.Length / 6;

					// Make sure that the first order numerator taps of every section are the second order numerator taps (to match new IPP implementation in MKL)
					for (int i = 0; i < sections; i++)
					{
						if(taps[i*6] == 0.0f && taps[(i*6)+1] == 0.0f)
						{
							taps[i*6] = taps[(i*6)+2];
							taps[(i*6)+1] = 0.0f;
							taps[(i*6)+2] = 0.0f;
						}
						else if(taps[i*6] == 0.0f)
						{
							taps[i*6] = taps[(i*6)+1];
							taps[(i*6)+1] = taps[(i*6)+2];
							taps[(i*6)+2] = 0.0f;
						}
					}

					int status;
					// Taps and delay line stay float arrays; only the native state is 16s.
					status = Factory.FunctionsImpl.IIRInitAlloc_BiQuad_16s(ref state, taps, sections, delayLine);
					if (status != 0)
					{
						String text = "Could not create float BiQuad IIR state structure";
						SignalAnalysis.Factory.FunctionsImpl.ReportError(text, status);
						return;
					}
				}
				else
				{
					// Short input supports only the BiQuad form.
					throw new NotImplementedException("IIRState ctor can only handle BiQuad for DataType Short. Filter Type was " + filterInputType.ToString()
					+ ", BiQuad was " + biQuad.ToString());
				}
			}
			else
			{
				// Mixed types, such as Short input with Float output, end up here as well.
				throw new NotImplementedException("IIRState ctor cannot handle other DataType's than Float and Short. FilterInputType was " + filterInputType.ToString()
					+ ", FilterOutputType was " + filterOutputType.ToString());
			}


		}

		/// <summary>
		/// IIRState Destructor.
		/// </summary>
		~IIRState()
		{
			Dispose(false);
		}

		/// <summary>
		/// Disposes the IIR filters state structure.
		/// </summary>
		public void Dispose()
		{
			// Suppressed before the free, so finalization stays off even if freeing reports an
			// error.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Dispose the content of the instance (handles null pointers).
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing)
		{
			// Serialises concurrent Dispose calls so each native free runs at most once.
			lock (this)
			{
				if (!disposed)
				{

					// The native state is unmanaged, so it is freed on the finalizer path too.
					if (disposing || state != IntPtr.Zero)
					{
						if (dataType == DataType.Float)
						{
							// A zero pointer, for example from an init that never allocated, is
							// not freed.
							if (state.ToPointer() != (void*)0)
							{
								int status = Factory.FunctionsImpl.IIRFree_32f(state);
								if (status != 0)
								{
									String text = "There was an error when freeing an IIR state structure of type Float";
									Factory.FunctionsImpl.ReportError(text, status);
								}
								// Cleared even after a failed free, so the block is never freed
								// twice.
								state = IntPtr.Zero;
							}
						}
						else if (dataType == DataType.Short)
						{
							if (state.ToPointer() != (void*)0)
							{
								int status = Factory.FunctionsImpl.IIRFree_16s(state);
								if (status != 0)
								{
									String text = "There was an error when freeing an IIR state structure of type Short";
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
	/// Internal delegate used to access IPP MKL IIR method.
	/// </summary>
	/// <param name="pSource">Pointer to input signal.</param>
	/// <param name="pDest">Pointer to space for filtered signal.</param>
	/// <param name="rank">Length of input signal.</param>
	/// <param name="length">Length of output signal.</param>
	/// <param name="state">Structure containing state information for IIR filters.</param>
	/// <returns>Return code from IPP implementation.</returns>
	internal delegate int IIRDelegate(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state);
}
