using System;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.SignalAnalysis;

namespace PRIROLOR.Platform.SignalAnalysis
{
	public class FunctionsImpl : FunctionsBaseImpl
	{
		[DllImport("Coredll.dll")]
		private static extern unsafe void memcpy(void *dst, void *src, int len);

		// static ints that contain the sizes of the basic types
		// use these variables from now on for marshalling instead
		// of using "Marshal.SizeOf((short)0.GetType())".
		private static int sizeShort = Marshal.SizeOf(typeof(short));
		/// <summary>
		/// These sizes are read once at type load and used by every Malloc_* helper.
		/// </summary>
		private static int sizeInt = Marshal.SizeOf(typeof(int));
		private static int sizeLong = Marshal.SizeOf(typeof(long));
		private static int sizeFloat = Marshal.SizeOf(typeof(float));
		private static int sizeDouble = Marshal.SizeOf(typeof(double));

		private const string ippDll = "BKIpp11.dll";

		[DllImport(ippDll, EntryPoint="BK_ippsFIR_Direct_16s")]
		private static extern unsafe int BK_ippsFIR_Direct_16s(short *pSrc, short *pDst, int length, short *pTaps, int order, short *pDelayLine, int *delayIndex);

		[DllImport(ippDll, EntryPoint="BK_ippsIIR_BiQuadDirect_16s")]
		private static extern unsafe int BK_ippsIIR_BiQuadDirect_16s(short *pSrc, short *pDst, int length, short *pTaps, int numBiQuad, int *pDelayLine);

		[DllImport("CoreDll.dll")]
		private static extern IntPtr malloc(int size);

		[DllImport("CoreDll.dll")]
		private static extern void free(IntPtr ptr);

		#region Basic Signal and Math

		[DllImport(ippDll, EntryPoint="BK_ippsAdd_16s")]
		private static extern unsafe int BK_ippsAdd_16s(short *pSrc1, short *pSrc2, short *pDst, int len);

		#endregion Basic Signal and Math

		#region IIR

		public override int IIRInitAlloc_BiQuad_32f(ref IntPtr pState, float[] taps, int numBq, float[] delayLine)
		{
			throw new NotImplementedException("IIRInitAlloc_BiQuad_32f is not implemented for Windows CE");
		}
		public override int IIRInitAlloc_32f(ref IntPtr pState, float[] taps, int order, float[] delayLine)
		{
			throw new NotImplementedException("IIRInitAlloc_32f is not implemented for Windows CE");
		}
		public override int IIR_32f(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state)
		{
			throw new NotImplementedException("IIR_32f is not implemented for Windows CE");
		}
		public override int IIRFree_32f(IntPtr pState)
		{
			throw new NotImplementedException("IIRFree_32f is not implemented for Windows CE");
		}

		public override unsafe int IIRFree_16s(IntPtr pState)
		{
			// The state is a native block of three pointers: [0] the section count, [1] the taps
			// and [2] the delay line, as built by IIRInitAlloc_BiQuad_16s. Each target is freed
			// before the block itself, because the block holds the only copies of those pointers.
			int **pIState = (int **)pState;
			this.Free(*(IntPtr *)pIState);
			this.Free(*(IntPtr *)(pIState + 1));
			this.Free(*(IntPtr *)(pIState + 2));
			// The block goes last because the frees above still read through it.
			this.Free((IntPtr)pIState);
			return 0;
		}

		/// <summary>
		///		Initialize and allocate a BiQuad IIR state.
		/// </summary>
		/// <param name="pState">IntPtr to a pointer that will point to the state vector upon success</param>
		/// <param name="taps">A float array with the complete set of taps. Must be entirely defined ([-1,1]).</param>
		/// <param name="numBiQuad">The number of Bi-Quads (order/2)</param>
		/// <param name="delayLine">An optional float array with initial values for the internal delay line</param>
		/// <returns>0 if all was well, non-zero if not</returns>
		public override unsafe int IIRInitAlloc_BiQuad_16s(ref IntPtr pState, float[] taps, int numBiQuad, float[] delayLine)
		{
			short *pTaps = null;
			int *pDelayLine = null;

			try
			{
				// There are six taps per Bi-Quad
				int tmpNumTaps = 6 * numBiQuad;

				// Allocate space for taps
				pTaps = (short *)(
					this.Malloc_16s(tmpNumTaps));

				// Copy over and cast taps.
				int i;
				for(i = 0; i < tmpNumTaps; i++)
				{
					// Taps are converted to Q15 by scaling by 32768, so 0.5 becomes 16384 and
					// -0.25 becomes -8192. The taps array must hold at least 6 * numBiQuad values.
					pTaps[i] = (short) Math.Min(Math.Round(taps[i] * 32768F), (double) Int16.MaxValue);
				}

				// Add scaling factor for all bi-quads (in case of first-order sections, order >= 1, only two taps and a scale factor is used. The last
				// two taps must be set to 0, but first-order IIR in general isn't really used.
				for(i = 0; i < numBiQuad; i++)
				{
					// This runs after the copy loop, so whatever the caller put at index 6*i+3 of
					// each section is replaced by 15.
					pTaps[6 * i + 3] = 15;
				}

				// Set up delay line
				int tmpDelayLineLength = 2 * numBiQuad;
				// The native biquad routine takes an int delay line, unlike the FIR, which uses
				// shorts.
				pDelayLine = (int *)this.Malloc_32s(tmpDelayLineLength);

				// Cast and copy delay line if specified.
				if (delayLine != null)
				{
					for(i = 0; i < tmpDelayLineLength; i++)
					{
						// Delay values are scaled to the full int range, so 0.5 becomes 1073741824
						// (half of Int32.MaxValue, rounded to even). When given, delayLine must
						// hold at least 2 * numBiQuad values.
						pDelayLine[i] = (int) Math.Round(delayLine[i] * Int32.MaxValue);
					}
				}
				// If no delay line is specified, fill it with zeroes to
				// make sure that all state information is defined at creation
				else
				{
					for(i = 0; i < tmpDelayLineLength; i++) pDelayLine[i]=0;
				}

				// Allocate space for state structure
				int **st = (int **)malloc(3*Marshal.SizeOf(typeof(IntPtr)));
				// Allocate space for int values
				int *i1 = (int *)malloc(sizeInt);
				int *i2 = (int *)malloc(sizeInt);

				*i1 = numBiQuad;
				*i2 = 0;

				// Point state structure at integers
				st[0] = i1;

				// Point state structure at taps
				st[1] = (int *)pTaps;

				// Point state structure at delay line
				st[2] = pDelayLine;

				// Point pState to state structure
				pState = new IntPtr(st);

				return 0;
			}
			catch (NotImplementedException e)
			{
				throw new NotImplementedException("Could not allocate memory for taps and/or delay line", e);
			}
		}

		/// <summary>
		///		Performe IIR BiQuad filtering
		/// </summary>
		/// <param name="pSource">Pointer to input vector</param>
		/// <param name="pDest">Pointer to output vector</param>
		/// <param name="rank">1 if the pointers point to pointers to the data</param>
		/// <param name="length">Length of input and output vectors</param>
		/// <param name="state">IIRState structure containing state information</param>
		/// <returns>0 if all was well, non-zero value if not</returns>
		public override unsafe int IIR_16s(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state)
		{
			short *pIIn = (short *)pSource;
			short *pIOut = (short *)pDest;
			// With rank 1, both arguments point to a pointer to the data, and only that first
			// pointer is used.
			if (rank == 1) // Two-dimensional data - special case
			{
				pIIn = (short *)(*(IntPtr *)pIIn);
				pIOut = (short *)(*(IntPtr *)pDest);
			}
			// This reads the same three-slot layout that IIRInitAlloc_BiQuad_16s writes; a state
			// from any other init method would be misread here.
			int **IIRState = (int **)state.state;
			int *iNr = (int *)(IntPtr)(*IIRState);
			short *pTaps = (short *)(*(IntPtr *)(IIRState + 1));
			int *pdlIIR = (int *)(*(IntPtr *)(IIRState + 2));

			// The native status code is passed back unchanged, so callers can hand it to
			// ReportError.
			return BK_ippsIIR_BiQuadDirect_16s(pIIn, pIOut, length, pTaps, *iNr, pdlIIR);
		}

		#endregion IIR

		#region FIR

		public override unsafe int FIRFree_16s(IntPtr pState)
		{
			// The FIR state has four slots: [0] order, [1] taps, [2] delay line and [3] the delay
			// index. All four are freed before the block.
			int **pISt = (int **)pState;
			this.Free(*(IntPtr *)pISt);
			this.Free(*(IntPtr *)(pISt + 1));
			this.Free(*(IntPtr *)(pISt + 2));
			this.Free(*(IntPtr *)(pISt + 3));
			this.Free((IntPtr)pISt);
			return 0;
		}

		public override unsafe int FIRFree_32f(IntPtr pState)
		{
			// The float FIR state has three slots: [0] order, [1] taps and [2] delay line.
			float **pISt = (float **)pState;
			this.Free(*(IntPtr *)pISt);
			this.Free(*(IntPtr *)(pISt + 1));
			this.Free(*(IntPtr *)(pISt + 2));
			this.Free((IntPtr)pISt);
			return 0;
		}
 
		/// <summary>
		///		FIR filter initialization and allocation
		/// </summary>
		/// <param name="pState">Pointer to FIR state structure</param>
		/// <param name="taps">An array of floats containing the filter taps</param>
		/// <param name="order">Number of filter taps</param>
		/// <param name="delayLine">Array containing the filter delay line memory</param>
		/// <returns>0 if nothing went wrong, other value if something did</returns>
		public override unsafe int FIRInitAlloc_16s(ref IntPtr pState, float[] taps, int order, float[] delayLine)
		{
			short *pTaps = null;
			short *pDelayLine = null;

			try
			{
				// Store number of taps
				int tmpNumTaps = order;

				// Allocate space for taps
				pTaps = (short *)(this.Malloc_16s(tmpNumTaps));

				// Copy over and cast taps.
				int i;
				for(i = 0; i < tmpNumTaps; i++)
				{
					// Same Q15 scaling as the IIR taps. The taps array must hold at least order
					// values.
					pTaps[i] = (short) Math.Min(Math.Round(taps[i] * 32768F), (double) Int16.MaxValue);
				}

				// Store length of delay line
				int tmpDelayLineLength = 2 * order;

				// Allocate space for delay line
				pDelayLine =
					(short *)(this.Malloc_16s(tmpDelayLineLength));

				// Cast and copy delay line if specified.
				if (delayLine != null)
				{
					for(i = 0; i < tmpDelayLineLength; i++)
					{
						pDelayLine[i] = (short) Math.Min(Math.Round(delayLine[i] * 32768F), (double) Int16.MaxValue);
					}
				}
				// If no delay line is specified, fill it with zeroes to
				// make sure that all state information is defined at creation
				else
				{
					for(i = 0; i < tmpDelayLineLength; i++) pDelayLine[i]=0;
				}

				// Allocate space for state structure
				int **st = (int **)malloc(4*Marshal.SizeOf(typeof(IntPtr)));
				// Allocate space for int values
				int *i1 = (int *)malloc(sizeInt);
				// This is the delay index handed to the native FIR. It starts at 0 and lives in
				// native memory, so its value carries from one FIR_16s call to the next.
				int *i2 = (int *)malloc(sizeInt);

				*i1 = order;
				*i2 = 0;

				// Point state structure at integers
				st[0] = i1;

				// Point state structure at taps
				st[1] = (int *)pTaps;

				// Point state structure at delay line
				st[2] = (int *)pDelayLine;

				// Point state structure at integer i2
				st[3] = i2;

				// Point pState to state structure
				pState = new IntPtr(st);

				return 0;
			}
			catch (NotImplementedException e)
			{
				throw new NotImplementedException("Could not allocate memory for taps and/or delay line", e);
			}
		}

		public override unsafe int FIRInitAlloc_32f(ref IntPtr pState, float[] taps, int order, float[] delayLine)
		{
			try
			{
				// Allocate space for taps
				float *pTaps = (float *)malloc(order*sizeFloat);

				// Allocate space for delay line
				float *pDelayLine = (float *)malloc(order*sizeFloat);

				// Allocate space for order
				int *pOrder = (int *)malloc(sizeInt);

				// Allocate space for state structure
				float **st = (float **)malloc(3*Marshal.SizeOf(typeof(IntPtr)));

				// Copy taps to local storage
				int i;
				for (i = 0; i < order; i++)
				{
					pTaps[i] = taps[i];
				}

				// Copy delay line to local storage if specified, or otherwise fill in zeroes
				if (delayLine != null)
				{
					for (i = 0; i < order; i++) pDelayLine[i] = delayLine[i];
				}
				else
				{
					for (i = 0; i < order; i++)	pDelayLine[i] = 0.0F;
				}

				*pOrder = order;

				// Point state structure at order
				st[0] = (float *)pOrder;

				// Point state structure at taps
				st[1] = pTaps;

				// Point state structure at delay line
				st[2] = pDelayLine;

				// Point pState to state structure
				pState = new IntPtr(st);

				return 0;
			}
			catch (NotImplementedException e)
			{
				throw new NotImplementedException("Could not allocate memory for taps and/or delay line", e);
			}
		}

		/// <summary>
		/// 	FIR filtering of the input vector pSource
		/// </summary>
		/// <param name="pSource">The input vector</param>
		/// <param name="pDest">The output vector</param>
		/// <param name="rank">1 if the pointers point to pointers to the data</param>
		/// <param name="length">Length of input and output vectors</param>
		/// <param name="state">FIRState structure containing state information</param>
		/// <returns>0 if nothing went wrong, other value if something did</returns>
		public override unsafe int FIR_16s(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state)
		{
			short *pI = (short *)pSource;
			short *pO = (short *)pDest;
			if (rank == 1) // Two-dimensional data - special case
			{
				pI = (short *)(*(IntPtr *)pI);
				pO = (short *)(*(IntPtr *)pDest);
			}
			// The slot order here must match FIRInitAlloc_16s: order, taps, delay line, then
			// index.
			int **FIRState = (int **)state.state;
			int *iNr = (int *)(IntPtr)(*FIRState);
			short *pTaps = (short *)(*(IntPtr *)(FIRState + 1));
			short *pdlIIR = (short *)(*(IntPtr *)(FIRState + 2));
			int *i2 = (int *)(*(IntPtr *)(FIRState + 3));

			return BK_ippsFIR_Direct_16s(pI, pO, length, pTaps, *iNr, pdlIIR, i2);
		}

		/// <summary>
		/// 	FIR filtering of the input vector pSource
		/// </summary>
		/// <param name="pSource">The input vector</param>
		/// <param name="pDest">The output vector</param>
		/// <param name="rank">1 if the pointers point to pointers to the data</param>
		/// <param name="length">Length of input and output vectors</param>
		/// <param name="state">FIRState structure containing state information</param>
		/// <returns>0 if nothing went wrong, other value if something did</returns>
		public override unsafe int FIR_32f(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state)
		{
			float *pI	= (float *)pSource;
			float *pO	= (float *)pDest;
			if (rank == 1) // Two-dimensional data - special case
			{
				pI = (float *)(*(IntPtr *)pI);
				pO = (float *)(*(IntPtr *)pDest);
			}

			// This expects the three-slot layout from FIRInitAlloc_32f, not the four-slot 16s
			// layout.
			float **FIRState	= (float **)state.state;
			int *iNr			= (int *)(IntPtr)(*FIRState);
			float *pTaps		= (float *)(IntPtr)(*(FIRState + 1));
			float *pdlIIR		= (float *)(IntPtr)(*(FIRState + 2));

			// Input sample i is read before output i is written, so pSource and pDest may be the
			// same buffer. With length 0 or less nothing changes and 0 is returned.
			for (int i = 0;	i < length; i++)
			{		// Loop times equals length of input vector

				// The delay line shifts up by one so that index 0 holds the newest sample. With
				// order 3 it goes from [a,b,c] to [x,a,b] when x arrives.
				for (int j = *iNr - 1; j >= 1; j--) pdlIIR[j] = pdlIIR[j - 1];
				*pdlIIR = *pI++;

				*(pO + i) = 0;	// Initialize destination sample to zero.
				// The output is the sum of taps[j] * delay[j], so taps[0] weights the newest
				// sample. The delay line keeps history across calls, so blocks can be filtered one
				// after another.
				for (int j = 0; j < *iNr; j++)			// This is the number of additions per sample
				{
					*(pO + i) += *pTaps++ * pdlIIR[j];
				}
				// pTaps was advanced order times inside the loop, so it is stepped back to the
				// first tap before the next sample.
				pTaps -= (*iNr); // Reset taps pointer
			}
			return 0;
		}

		#endregion FIR

		public override IntPtr Malloc_16s(int len)
		{
			// The byte count is len * 2, so a len above about a billion overflows int before
			// malloc sees it.
			return malloc(len * sizeShort);
		}

		public override IntPtr Malloc_32s(int len)
		{
			return malloc(len * sizeInt);
		}

		public override IntPtr Malloc_64s(int len)
		{
			return malloc(len * sizeLong);
		}

		public override IntPtr Malloc_32f(int len)
		{
			return malloc(len * sizeFloat);
		}

		public override IntPtr Malloc_32fc(int len)
		{
			// Each complex element is two floats, so len 4 requests 32 bytes.
			return malloc(2 * len * sizeFloat);
		}

		public override IntPtr Malloc_64f(int len)
		{
			return malloc(len * sizeDouble);
		}

		public override void Free(IntPtr p)
		{
			free(p);
		}

		[CLSCompliant(false)]
		public override unsafe void Memcpy(byte *dst, byte *src, int len)
		{
			memcpy(dst, src, len);
		}

		public override Int32 Sine_16sc(IntPtr pDst, Int32 len, double magn, double rfreq, IntPtr pPhase, HintAlgorithm hint)
		{
			throw new NotImplementedException("Sine_16sc is not implemented for Windows CE");
		}

		#region Mathematical Functions (ippsAdd, ippsAddC, ippsMulC)

		/// <summary>
		///	Adds the samples of two vectors and stores 
		///	the result in the samples of the destination vector. 
		/// </summary>
		/// <param name="pSource1">Pointer to the first vector.</param>
		/// <param name="pSource2">Pointer to the second vector.</param>
		/// <param name="pDest">Pointer to the destination vector.</param>
		/// <param name="length">Length of the vectors, slength.</param>
		/// <returns>0 if everything went ok, Ipp error code otherwise.</returns>
		public override unsafe int Add_16s(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			short *pIn1 = (short *)pSource1;
			short *pIn2 = (short *)pSource2;
			short *pOut = (short *)pDest;
			// Only this add goes through the native library, so only this one can return a nonzero
			// code.
			return BK_ippsAdd_16s(pIn1, pIn2, pOut, length);

		}

		/// <summary>
		///	Adds the samples of two vectors and stores 
		///	the result in the samples of the destination vector. 
		/// </summary>
		/// <param name="pSource1">Pointer to the first vector.</param>
		/// <param name="pSource2">Pointer to the second vector.</param>
		/// <param name="pDest">Pointer to the destination vector.</param>
		/// <param name="length">Length of the vectors, slength.</param>
		/// <returns>0 if everything went ok, Ipp error code otherwise.</returns>
		public override unsafe int Add_32f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			float *pIn1 = (float *)pSource1;
			float *pIn2 = (float *)pSource2;
			float *pOut = (float *)pDest;
			// The loop is done in managed code and always returns 0. A length of 0 or less leaves
			// pDest untouched.
			for (int i = 0; i < length; i++)
			{
				*(pOut + i) = *(pIn1 + i) + *(pIn2 + i);
			}

			return 0;
		}

		/// <summary>
		///	Adds the samples of two vectors and stores 
		///	the result in the samples of the destination vector (64 FP). 
		/// </summary>
		/// <param name="pSource1">Pointer to the first vector.</param>
		/// <param name="pSource2">Pointer to the second vector.</param>
		/// <param name="pDest">Pointer to the destination vector.</param>
		/// <param name="length">Length of the vectors, slength.</param>
		/// <returns>0 if everything went ok, Ipp error code otherwise.</returns>
		public override unsafe int Add_64f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			double *pIn1 = (double *)pSource1;
			double *pIn2 = (double *)pSource2;
			double *pOut = (double *)pDest;
			for (int i = 0; i < length; i++)
			{
				*(pOut + i) = *(pIn1 + i) + *(pIn2 + i);
			}

			return 0;
		}

		/// <summary>
		/// Adds a constant value to the samples of the source vector.
		/// </summary>
		/// <param name="val">Constant value to be added.</param>
		/// <param name="pSourceDest">Pointer to the source vector.</param>
		/// <param name="length">Length of the source and destination vectors, slength.</param>
		public override unsafe int AddC_32f_I(float val, IntPtr pSourceDest, int length)
		{
			float *pIn = (float *)pSourceDest;
			// The vector is updated in place, and 0 is always returned.
			for (int i = 0; i < length; i++)
			{
				*(pIn + i) += val;
			}

			return 0;
		}

		/// <summary>
		/// Adds a constant value to the samples of the source vector.
		/// </summary>
		/// <param name="val">Constant value to be added.</param>
		/// <param name="pSourceDest">Pointer to the source vector.</param>
		/// <param name="length">Length of the source and destination vectors, slength.</param>
		public override unsafe int AddC_64f_I(double val, IntPtr pSourceDest, int length)
		{
			double *pIn = (double *)pSourceDest;
			for (int i = 0; i < length; i++)
			{
				*(pIn + i) += val;
			}

			return 0;
		}

		/// <summary>
		/// Multiplies the samples of the source vector by a constant value and 
		/// stores the result in the samples of the destination vector.
		/// </summary>
		/// <param name="pSource1">Pointer to the source vector.</param>
		/// <param name="val">Constant value to be multiplied.</param>
		/// <param name="pDest">Pointer to the destination vector.</param>
		/// <param name="length">Length of the source and destination vectors, slength.</param>
		public override unsafe int MulC_32f(IntPtr pSource1, float val, IntPtr pDest, int length)
		{
			float *pIn1 = (float *)pSource1;
			float *pOut = (float *)pDest;
			// Source and destination may be the same buffer, because each element is read before
			// it is written.
			for (int i = 0; i < length; i++)
			{
				*(pOut + i) = *(pIn1 + i) * val;
			}
			return 0;
		}

		/// <summary>
		/// Multiplies the samples of the source vector by a constant value and 
		/// stores the result in the samples of the destination vector.
		/// </summary>
		/// <param name="pSource1">Pointer to the source vector.</param>
		/// <param name="val">Constant value to be multiplied.</param>
		/// <param name="pDest">Pointer to the destination vector.</param>
		/// <param name="length">Length of the source and destination vectors, slength.</param>
		public override unsafe int MulC_64f(IntPtr pSource1, double val, IntPtr pDest, int length)
		{
			double *pIn1 = (double *)pSource1;
			double *pOut = (double *)pDest;
			for (int i = 0; i < length; i++)
			{
				*(pOut + i) = *(pIn1 + i) * val;
			}
			return 0;
		}

		#endregion

		#region Error Reporting

		public override string GetErrorString(int errorCode)
		{
			throw new NotImplementedException("GetErrorString is not implemented for Windows CE");
		}
		
		public override void ReportError(string message, int errorCode)
		{
			// Code 0 means success. The call returns without throwing and only traces when
			// warnings are enabled.
			if (errorCode == 0)
			{
				if (PRIROLOR.Platform.Tools.Debug.TraceWarning)
				{
					PRIROLOR.Platform.Tools.Debug.Trace("ReportError(string, int) called with errorCode == 0, signaling no error");
				}
				return;
			}

			Exception ex = null;
			switch (errorCode)
			{
				// These two codes both map to DivideByZeroException.
				case -9949:
				case 6:
				{
					// GetErrorString always throws NotImplementedException here, so the catch
					// branch builds the exception. The try is kept so the combined message is used
					// wherever error strings are provided.
					try
					{
						ex = new DivideByZeroException(message + ". Error reported by implementation layer: " + this.GetErrorString(errorCode));
					}
					catch(NotImplementedException)
					{
						ex = new DivideByZeroException(message);
					}
					break;
				}

				case -3:
				{
					try
					{
						ex = new OutOfMemoryException(message + ". Error reported by implementation layer: " + this.GetErrorString(errorCode));
					}
					catch(NotImplementedException)
					{
						ex = new OutOfMemoryException(message);
					}
					break;
				}

				case -2:
				{
					try
					{
						ex = new NullReferenceException(message + ". Error reported by implementation layer: " + this.GetErrorString(errorCode));
					}
					catch(NotImplementedException)
					{
						ex = new NullReferenceException(message);
					}
					break;
				}

				case 1:
				{
					try
					{
						ex = new InvalidOperationException(message + ". Error reported by implementation layer: " + this.GetErrorString(errorCode));
					}
					catch(NotImplementedException)
					{
						ex = new InvalidOperationException(message);
					}
					break;
				}

				// Codes 4 and 9 become NotFiniteNumberException.
				case 4:
				case 9:
				{
					try
					{
						ex = new NotFiniteNumberException(message + ". Error reported by implementation layer: " + this.GetErrorString(errorCode));
					}
					catch(NotImplementedException)
					{
						ex = new NotFiniteNumberException(message);
					}
					break;
				}

				// Every code from -9999 to -9945 except -9949 (handled above), plus -5, -4 and -1,
				// becomes ArgumentOutOfRangeException.
				case -9999: case -9998: case -9997: case -9996: case -9995:
				case -9994: case -9993: case -9992: case -9991: case -9990:
				case -9989: case -9988: case -9987: case -9986: case -9985:
				case -9984: case -9983: case -9982: case -9981: case -9980:
				case -9979: case -9978: case -9977: case -9976: case -9975:
				case -9974: case -9973: case -9972: case -9971: case -9970:
				case -9969: case -9968: case -9967: case -9966: case -9965:
				case -9964: case -9963: case -9962: case -9961: case -9960:
				case -9959: case -9958: case -9957: case -9956: case -9955:
				case -9954: case -9953: case -9952: case -9951: case -9950:
				case -9948: case -9947: case -9946: case -9945:
				case -5:
				case -4:
				case -1:
				{
					try
					{
						ex = new ArgumentOutOfRangeException(message + ". Error reported by implementation layer: " + this.GetErrorString(errorCode));
					}
					catch(NotImplementedException)
					{
						ex = new ArgumentOutOfRangeException(message);
					}
					break;
				}

				// Any unlisted code becomes InvalidOperationException, and the error-string lookup
				// is skipped.
				default:
				{
					ex = new InvalidOperationException(message);
					break;
				}
			}
			
			// Every nonzero code reaches this point with ex set, so this method never returns
			// normally for an error.
			throw ex;
		}
		#endregion Error Reporting
	}
}
