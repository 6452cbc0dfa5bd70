using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// The FunctionsBaseImpl class in namespace PRIROLOR.Platform.SignalAnalysis.
	/// </summary>
	public abstract class FunctionsBaseImpl
	{
		/// <summary>
		/// This functions is called for releasing memory allocated by IIRInitFcn
		/// </summary>
		/// <param name="pState">Handle to previously initialized state structure.</param>
		/// <returns></returns>
		public virtual int IIRFree_32f(IntPtr pState)
		{	
			// Every member of this base throws NotImplementedException. A platform subclass
			// overrides what it supports, so a missing override shows only when that function is
			// first called. Int results are status codes, and callers in this library treat 0 as
			// success.
			throw new NotImplementedException("int IIRFree_32f(IntPtr pState) not implemented on this platform");
		}


		/// <summary>
		/// IIR filter allocation and initialization functions. Computes the required size for the initialiszation 
		/// structure and allocates buffer memory.
		/// </summary>
		/// <param name="pState">Pointer to the pointer to the initiation structure.</param>
		/// <param name="taps">Real array containing coefficients </param>
		/// <param name="numBq">Number of biquads</param>
		/// <param name="delayLine">Reference designated delay line. Delay line -> state of IIR filter.</param>
		/// <returns></returns>
		public virtual int IIRInitAlloc_BiQuad_32f (ref IntPtr pState, float[] taps, int numBq, float[] delayLine)
		{	
			// On success pState receives a handle owned by the caller, to be released with
			// IIRFree_32f.
			throw new NotImplementedException("int IIRInitAlloc_BiQuad_32f(ref IntPtr pState, float [] taps, int numBq, float [] delayLine) not implemented on this platform");
		}
		
		/// <summary>
		/// IIR filter allocation and initialization functions. Computes the required size for the initialiszation 
		/// structure and allocates buffer memory.
		/// </summary>
		/// <param name="pState">Pointer to the pointer to the initiation structure.</param>
		/// <param name="taps">Coefficients, contains real and imag part if complex. </param>
		/// <param name="order">Number of coefficients</param>
		/// <param name="delayLine">Reference designated delay line. Delay line -> state of IIR filter.</param>
		/// <returns></returns>
		public virtual int IIRInitAlloc_32f (ref IntPtr pState, float[] taps, int order, float[] delayLine)
		{	
			// order counts coefficients. The handle returned in pState is released with
			// IIRFree_32f.
			throw new NotImplementedException("int IIRInitAlloc_32f(ref IntPtr pState, float [] taps, int order, float [] delayLine) not implemented on this platform");
		}

		/// <summary>
		/// This functions calculates the output for a block of input samples
		/// </summary>
		/// <param name="pSource">Pointer to onput buffer</param>
		/// <param name="pDest">Pointer to output buffer</param>
		/// <param name="rank">Domain rank to apply transform along, always 0</param>
		/// <param name="length">Number of samples to process</param>
		/// <param name="state">Initialized state structure</param>
		/// <returns></returns>
		public virtual int IIR_32f(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state)
		{
			throw new NotImplementedException("int IIR_32f(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state) not implemented on this platform");
		}


        /// <summary>
        /// This functions calculates the output for a block of input samples
        /// </summary>
        /// <param name="Source"> Input vector</param>
        /// <param name="Dest"> Output vector</param>
        /// <param name="length"> length of source</param>
        /// <param name="state"> Filter state</param>
        /// <returns>Ipp error code</returns>
        public virtual int IIR_32f(float [] Source, float [] Dest, int length, IntPtr  state)
        {
            // This overload takes managed arrays and receives the state as a raw handle instead of
            // an IIRState.
            throw new NotImplementedException("IIR_32f(float [] Source, float []  Dest, int length, IntPtr state)");
        }
        
        #region IIR functions for 16 bit integers

		/// <summary>
		/// This functions is called for releasing memory allocated by IIRInitFcn
		/// </summary>
		/// <param name="pState">Handle to previously initialized state structure.</param>
		/// <returns></returns>
		public virtual int IIRFree_16s(IntPtr pState)
		{	
			// Pairs with IIRInitAlloc_BiQuad_16s.
			throw new NotImplementedException("int IIRFree_16s(IntPtr pState) not implemented on this platform");
		}


		/// <summary>
		/// IIR filter allocation and initialization functions. Computes the required size for the initialiszation 
		/// structure and allocates buffer memory.
		/// </summary>
		/// <param name="pState">Pointer to the pointer to the initiation structure.</param>
		/// <param name="taps">Real array containing coefficients </param>
		/// <param name="numBq">Number of biquads</param>
		/// <param name="delayLine">Reference designated delay line. Delay line -> state of IIR filter.</param>
		/// <returns></returns>
		public virtual int IIRInitAlloc_BiQuad_16s (ref IntPtr pState, float[] taps, int numBq, float[] delayLine)
		{	
			// Coefficients and delay line stay float even though the samples are 16-bit.
			throw new NotImplementedException("int IIRInitAlloc_BiQuad_16s(ref IntPtr pState, float [] taps, int numBq, float [] delayLine) not implemented on this platform");
		}
		
		/// <summary>
		/// This functions calculates the output for a block of input samples
		/// </summary>
		/// <param name="pSource">Pointer to onput buffer</param>
		/// <param name="pDest">Pointer to output buffer</param>
		/// <param name="rank">Domain rank to apply transform along, always 0</param>
		/// <param name="length">Number of samples to process</param>
		/// <param name="state">Initialized state structure</param>
		/// <returns></returns>
		public virtual int IIR_16s(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state)
		{
			throw new NotImplementedException("int IIR_16s(IntPtr pSource, IntPtr pDest, int rank, int length, IIRState state) not implemented on this platform");
		}


        /// <summary>
        /// This functions gets a copy of the present delayline
        /// </summary>
        /// <param name="state"></param>
        /// <param name="pDlyLine"></param>
        /// <returns></returns>
        public virtual int IIRGetDlyLine_32f(IIRState state, IntPtr pDlyLine)
        {	
            // Copies the delay line out of state into pDlyLine. The caller owns that memory and
            // must size it for the filter.
            throw new NotImplementedException("int IIRGetDlyLine_32f(IIRState state, IntPtr pDlyLine) not implemented on this platform");
        }


        /// <summary>
        /// This functions sets the present delayline
        /// </summary>
        /// <param name="state"></param>
        /// <param name="pDlyLine"></param>
        /// <returns></returns>
        public virtual int IIRSetDlyLine_32f(IIRState state, IntPtr pDlyLine)
        {	
            // Overwrites the filter's delay line from pDlyLine, for example to restore a line
            // saved with IIRGetDlyLine_32f.
            throw new NotImplementedException("int IIRSetDlyLine_32f(IIRState state, IntPtr pDlyLine) not implemented on this platform");
        }


		#endregion


		/// <summary>
		/// This functions is called for releasing memory allocated by FIRInitFcn
		/// </summary>
		/// <param name="pState">Handle to previously initialized state structure.</param>
		/// <returns></returns>
		public virtual int FIRFree_32f (IntPtr pState)
		{	
			// Releases state handles produced by the FIR init functions.
			throw new NotImplementedException("int FIRFree_32f(IntPtr pState) not implemented on this platform");
		}

		/// <summary>
		/// FIR filter allocation and initialization functions. Computes the required size for the initialiszation 
		/// structure and allocates buffer memory.
		/// </summary>
		/// <param name="pState">Pointer to the pointer to the initiation structure.</param>
		/// <param name="taps">Coefficients, contains real and imag part if complex. </param>
		/// <param name="order">Number of coefficients</param>
		/// <param name="delayLine">Reference designated delay line. Delay line -> state of FIR filter.</param>
		/// <returns></returns>
		public virtual int FIRInitAlloc_32f (ref IntPtr pState, float[] taps, int order, float[] delayLine)
		{	
			throw new NotImplementedException("int FIRInitAlloc_32f(ref IntPtr pState, float [] taps, int order, float [] delayLine) not implemented on this platform");
		}

		/// <summary>
		/// Multirate FIR filter allocation and initialization functions. Computes the required size for the initialiszation 
		/// structure and allocates buffer memory.
		/// </summary>
		/// <param name="pState">Pointer to the pointer to the initiation structure.</param>
		/// <param name="taps">Coefficients, contains real and imag part if complex. </param>
		/// <param name="order">Number of coefficients</param>
		/// <param name="upFactor">Multi-rate modulation upsampling factor</param>
		/// <param name="upPhase">Multi-rate modulation upsampling phase</param>
		/// <param name="downFactor">Multi-rate modulation downsampling factor</param>
		/// <param name="downPhase">Multi-rate modulation downsampling phase</param>
		/// <param name="delayLine">Reference designated delay line. Delay line -> state of FIR filter.</param>
		/// <returns></returns>
		public virtual int FIRMRInitAlloc_32f (ref IntPtr pState, float[] taps, int order, int upFactor, 
			int upPhase, int downFactor, int downPhase, float[] delayLine)
		{	
			// The rate change is upFactor over downFactor. For example, up 3 and down 2 gives 3
			// output samples for every 2 input samples.
			throw new NotImplementedException("int FIRMRInitAlloc_32f(ref IntPtr pState, float [] taps, int order, float [] delayLine) not implemented on this platform");
		}

		/// <summary>
		/// This functions calculates the output for a block of input samples
		/// </summary>
		/// <param name="pSource">Pointer to onput buffer</param>
		/// <param name="pDest">Pointer to output buffer</param>
		/// <param name="rank">Domain rank to apply transform along, always 0</param>
		/// <param name="length">Number of samples to process</param>
		/// <param name="state">Initialized state structure</param>
		/// <returns></returns>
		public virtual int FIR_32f(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state)
		{
			throw new NotImplementedException("int FIR_32f(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state) not implemented on this platform");
		}



		#region FIR functions for 16 bit integers

		/// <summary>
		/// This functions is called for releasing memory allocated by FIRInitFcn
		/// </summary>
		/// <param name="pState">Handle to previously initialized state structure.</param>
		/// <returns></returns>
		public virtual int FIRFree_16s (IntPtr pState)
		{	
			throw new NotImplementedException("int FIRFree_16s(IntPtr pState) not implemented on this platform");
		}

		/// <summary>
		/// FIR filter allocation and initialization functions. Computes the required size for the initialiszation 
		/// structure and allocates buffer memory.
		/// </summary>
		/// <param name="pState">Pointer to the pointer to the initiation structure.</param>
		/// <param name="taps">Coefficients, contains real and imag part if complex. </param>
		/// <param name="order">Number of coefficients</param>
		/// <param name="delayLine">Reference designated delay line. Delay line -> state of FIR filter.</param>
		/// <returns></returns>
		public virtual int FIRInitAlloc_16s (ref IntPtr pState, float[] taps, int order, float[] delayLine)
		{	
			// The 16-bit FIR still takes float taps and a float delay line.
			throw new NotImplementedException("int FIRInitAlloc_16s(ref IntPtr pState, float [] taps, int order, float [] delayLine) not implemented on this platform");
		}

		/// <summary>
		/// This functions calculates the output for a block of input samples
		/// </summary>
		/// <param name="pSource">Pointer to onput buffer</param>
		/// <param name="pDest">Pointer to output buffer</param>
		/// <param name="rank">Domain rank to apply transform along, always 0</param>
		/// <param name="length">Number of samples to process</param>
		/// <param name="state">Initialized state structure</param>
		/// <returns></returns>
		public virtual int FIR_16s(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state)
		{
			throw new NotImplementedException("int FIR_16s(IntPtr pSource, IntPtr pDest, int rank, int length, FIRState state) not implemented on this platform");
		}

		#endregion

		#region Memory functions
		/// <summary>
		/// This functions allocates a new block of memory, aligned by 16 for use with for example the DLL functions
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual IntPtr Malloc_16s(int len)
		{
			// len counts 16-bit elements, not bytes, and FFTDescriptor halves a byte count before
			// calling it. Memory from every Malloc_ function is released with Free.
			throw new NotImplementedException("IntPtr Malloc_16s(int len) not implemented on this platform");
		}

		/// <summary>
		/// This functions allocates a new block of memory, aligned by 16 for use with for example the DLL functions
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual IntPtr Malloc_32s(int len)
		{
			throw new NotImplementedException("IntPtr Malloc_32s(int len) not implemented on this platform");
		}

		/// <summary>
		/// This functions allocates a new block of memory, aligned by 16 for use with for example the DLL functions
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual IntPtr Malloc_64s(int len)
		{
			throw new NotImplementedException("IntPtr Malloc_64s(int len) not implemented on this platform");
		}

		/// <summary>
		/// This functions allocates a new block of memory, aligned by 16 for use with for example the DLL functions
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual IntPtr Malloc_32f(int len)
		{
			throw new NotImplementedException("IntPtr Malloc_32f(int len) not implemented on this platform");
		}

		/// <summary>
		/// This functions allocates a new block of memory, aligned by 16 for use with for example the DLL functions
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual IntPtr Malloc_32fc(int len)
		{
			// Each 32fc element is a real and imaginary float pair.
			throw new NotImplementedException("IntPtr Malloc_32fc(int len) not implemented on this platform");
		}

		/// <summary>
		/// This functions allocates a new block of memory, aligned by 16 for use with for example the DLL functions
		/// </summary>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual IntPtr Malloc_64f(int len)
		{
			throw new NotImplementedException("IntPtr Malloc_64f(int len) not implemented on this platform");
		}


		/// <summary>
		/// This functions frees a memory block allocated, copied or aligned by 16.
		/// </summary>
		/// <param name="p"></param>
		public virtual void Free(IntPtr p)
		{
			// Only for blocks from the Malloc_ functions. FFT specs and filter states have their
			// own release functions.
			throw new NotImplementedException("void Free(IntPtr p) not implemented on this platform");
		}

		/// <summary>
		/// Marked non-CLS-compliant because the parameters are unmanaged pointers, which some .NET
		/// languages cannot pass.
		/// </summary>
		[CLSCompliant(false)]
		public virtual unsafe void Memcpy(byte* Destination, byte* Source, int Length)
		{
			throw new NotImplementedException("void Memcpy(byte* Destination, byte* Source, int Length) not implemented on this platform");
		}

		#endregion

		/// <summary>
		/// This function produces a sine tone prior to, possibly, using the tone to perform generation
		/// </summary>
		/// IPP Doc: Tone Signal
		/// <param name="pDst">Pointer to the destination vector.</param>
		/// <param name="len">Length of vector</param>
		/// <param name="magn">Maximum amplitude to be generated. Value range of sine tone at pDst buffer is [-2^magn , 2^magn]</param>
		/// <param name="rfreq">Related frequency.</param>
		/// <param name="pPhase">In: Initial phase value in the range [-2pi, 2pi]. Out: Phase value on the output, 
		/// normalized to to the range [0, 2pi].</param>
		/// <param name="hint">Codes desired algorithm option(s) for the computational method</param>
		/// <returns></returns>
		public virtual int Sine_16sc(IntPtr pDst, int len, double magn, double rfreq, IntPtr pPhase, HintAlgorithm hint)
		{
			// pPhase is read as the start phase and overwritten with the end phase, so passing it
			// back unchanged continues the tone across blocks.
			throw new NotImplementedException("int Tone_Direct_16sc(short *pDst, int len, short magn, float rfreq, float *pPhase, HintAlgorithm hint) not implemented on this platform");
		}


		#region FFT functions



        /// <summary>
        /// This function initializes the FFT SPec structure
        /// </summary>
        /// <param name="pFFTSpec"></param>
        /// <param name="order">The number of samples is 2^order.</param>
        /// <param name="flag">Normalization Flag</param>
        /// <param name="hint">Algorithm selection hint</param>
        /// <returns></returns>
        public virtual int FFTInitAlloc_32f    (out IntPtr pFFTSpec, int order, FFTNormaliseFlag flag, HintAlgorithm hint )
		{
			// The transform size is 2^order samples, so order 10 gives 1024. The spec returned is
			// released with FFTFree_32f, not Free.
			throw new NotImplementedException ("int FFTInitAlloc_32f(out IntPtr pFFTSpec, int order, FFTNormaliseFlag flag, HintAlgorithm hint) not implemented on this platform");
		}

        /// <summary>
        /// This function frees the FFT spec structure
        /// </summary>
        /// <param name="pFFTSpec"></param>
        /// <returns></returns>
        public virtual int FFTFree_32f  (IntPtr pFFTSpec)
		{
			throw new NotImplementedException ("int FFTFree_32f(IntPtr pFFTSpec) not implemented on this platform");
		}

		/// <summary>
		/// Reports the work buffer size in bytes. FFTDescriptor allocates one such buffer per spec
		/// and passes it to every transform.
		/// </summary>
		public virtual int FFTGetBufSize_R_32f(IntPtr pFFTSpec, out int size)
		{
			throw new NotImplementedException ("int FFTGetBufSize(IntPtr pFFTSpec, out int size) not implemented on this platform");
		}

		/// <summary>
		/// pBuffer is the work buffer sized by FFTGetBufSize_R_32f for the same pFFTSpec.
		/// </summary>
		public virtual int FFTFwd_32f (IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer)
		{
			throw new NotImplementedException ("int FFTFwd_32f(IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer) not implemented on this platform");
		}

		public virtual int FFTInv_32f (IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer)
		{
			throw new NotImplementedException ("int FFTInv_32f(IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer) not implemented on this platform");
		}

		/// <summary>
		/// Real-input forward transform producing packed output. FFTInv_PackToR_32f takes that
		/// packed form back to real samples.
		/// </summary>
		public virtual int FFTFwd_RToPack_32f (IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer)
		{
			throw new NotImplementedException ("int FFTFwd_RToPack_32f(IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer) not implemented on this platform");
		}

		public virtual int FFTInv_PackToR_32f (IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer)
		{
			throw new NotImplementedException ("int FFTInv_PackToR_32f(IntPtr pSource, IntPtr pDest, IntPtr pFFTSpec, IntPtr pBuffer) not implemented on this platform");
		}

		#endregion

		#region Vector Arithmetic
		/// <summary>
		/// Vector binds Add_16s, Add_32f and Add_64f to AddDelegate, so their signatures must keep
		/// matching it.
		/// </summary>
		public virtual int Add_16s(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Add_16s(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length) not implemented on this platform");
		}

		public virtual int Add_32f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Add_32f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length) not implemented on this platform");
		}

		/// <summary>
		/// The _I variants work in place, and the result overwrites pSourceDest.
		/// </summary>
		public virtual int Add_32f_I(IntPtr pSource, IntPtr pSourceDest, int length)
		{
			throw new NotImplementedException("int Add_32f(IntPtr pSource, IntPtr pSourceDest, int length) not implemented on this platform");
		}

		/// <summary>
		/// Adds the constant val to each of length elements.
		/// </summary>
		public virtual int AddC_32f(IntPtr pSource, float val, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int AddC_32f(IntPtr pSource, float val, IntPtr pDest, int length");
		}

		public virtual int AddC_32f_I(float val, IntPtr pSourceDest, int length)
		{
			throw new NotImplementedException("int AddC_32f_I(float val, IntPtr pSourceDest, int length");
		}

		public virtual int Add_64f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Add_64f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length) not implemented on this platform");
		}

		public virtual int Add_64f_I(IntPtr pSource, IntPtr pSourceDest, int length)
		{
			throw new NotImplementedException("int Add_64f_I(IntPtr pSource, IntPtr pSourceDest, int length) not implemented on this platform");
		}

		public virtual int AddC_64f(IntPtr pSource, double val, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int AddC_64f(IntPtr pSource, double val, IntPtr pDest, int length");
		}

		public virtual int AddC_64f_I(double val, IntPtr pSourceDest, int length)
		{
			throw new NotImplementedException("int AddC_64f_I(double val, IntPtr pSourceDest, int length)");
		}



		/// <summary>
		/// Element-wise product over length elements.
		/// </summary>
		public virtual int Mul_32f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Mul_32f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length) not implemented on this platform");
		}

		public virtual int Mul_32f_I(IntPtr pSource1, IntPtr pSRCdST, int length)
		{
			throw new NotImplementedException("int Mul_32f_I(IntPtr pSource1, IntPtr pSrcDst, int length) not implemented on this platform");
		}

		public virtual int MulC_32f(IntPtr pSource1, float val, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Mul_32f(IntPtr pSource1, float val, IntPtr pDest, int length) not implemented on this platform");
		}
		
		public virtual int MulC_32f_I( float val, IntPtr pSourceDest, int length)
		{
			throw new NotImplementedException("int MulC_32f_I( float val, IntPtr pSourceDest, int length) not implemented on this platform");
		}

		public virtual int Mul_64f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Mul_64f(IntPtr pSource1, IntPtr pSource2, IntPtr pDest, int length) not implemented on this platform");
		}


		public virtual int MulC_64f(IntPtr pSource, double val, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Mul_64f(IntPtr pSource, double val, IntPtr pDest, int length) not implemented on this platform");
		}


		public virtual int MulC_64f_I( double val, IntPtr pSourceDest, int length)
		{
			throw new NotImplementedException("int MulC_64f_I( double val, IntPtr pSourceDest, int length) not implemented on this platform");
		}

		#endregion


		public virtual int Magnitude_32fc(IntPtr pSource, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int Magnitude_32fc(IntPtr pSource, IntPtr pDest, int length) not implemented on this platform");
		}


		/// <summary>
		/// Vector.PowerSpectr calls this once per window, with complex float input and float output
		/// of length elements each.
		/// </summary>
		public virtual int PowerSpectr_32fc(IntPtr pSource, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int PowerSpectr_32fc(IntPtr pSource, IntPtr pDest, int length) not implemented on this platform");
		}


		/// <summary>
		/// The norms return the value itself, not a status code. Inf is the largest magnitude and
		/// L2 the square root of the sum of squares, so {3, -4} gives 4 and 5.
		/// </summary>
		public virtual float Norm_Inf_16s32f(IntPtr pSource, int length)
		{
			throw new NotImplementedException("float Norm_Inf_16s32f(IntPtr pSource, int length) not implemented on this platform");
		}

		public virtual float Norm_L2_16s32f(IntPtr pSource, int length)
		{
			throw new NotImplementedException("float Norm_16s32f(IntPtr pSource, int length) not implemented on this platform");
		}

		public virtual float Norm_L2_32f(IntPtr pSource, int length)
		{
			throw new NotImplementedException("float Norm_32f(IntPtr pSource, int length) not implemented on this platform");
		}


		/// <summary>
		/// Converts len 16-bit integers to float.
		/// </summary>
		public virtual int Convert_16s32f(IntPtr pSource, IntPtr pDest, int len)
		{
			throw new NotImplementedException("Convert_16s32f( IntPtr pSource, IntPtr pDest, int len) not implemented on this platform");
		}

        /// <summary>
        /// Converts scalesample by left shifting (value << scalefactor) to 32 bit float. 
        /// </summary>
        /// <param name="pSource">Pointer to 32 bit integer data source</param>
        /// <param name="pDest">Pointer to 32 bit float data destination</param>
        /// <param name="len">Number of data elements to transfer</param>
        /// <returns>Return errorcode</returns>
		public virtual int Convert_32s32f(IntPtr pSource, IntPtr pDest, int len)
		{
			throw new NotImplementedException("Convert_32s32f( IntPtr pSource, IntPtr pDest, int len) not implemented on this platform");
		}


		#region Alternate xyx functions

		/// <summary>
		/// Multiplies the elements of the given vector by the element-wise products of
		/// the input vectors A elements by -1 * ((B elements Imagecomponent) ) + jB (B elements realcomponent))
		/// </summary>
		/// <param name="pSrc1">vector A</param>
		/// <param name="pSrc2">vector B</param>
		/// <param name="pDst">equals A x jB</param>
		/// <param name="length">length of vectors</param>
		/// <returns>IPP code</returns>
		public virtual int MulPack_32f(IntPtr pSrc1, IntPtr  pSrc2, IntPtr  pDst, int length)
		{
			throw new NotImplementedException("int MulPack_32f(IntPtr pSrc1, IntPtr  pSrc2, IntPtr  pDst, int length) not implemented on this platform");
		}

		/// <summary>
		/// Multiplies complex conjugate vector B by  j, multiplies A x jB, 
		/// stores result into complex conjugate vector B. 
		/// Multiplies input vector A  elements by 
		/// (-1 * Bi element) + j (Br element). vectors contain (real + j * imagin.)
		/// </summary>
		/// <param name="pSrc">vector A</param>
		/// <param name="pSrcDst">complex conj vector B, destination contains j*B</param>
		/// <param name="length">length of A and B</param>
		/// <returns>IPP code</returns>
		public virtual int MulPack_32f_I(IntPtr pSrc, IntPtr pSrcDst, int length)
		{
			throw new NotImplementedException("int MulPack_32f_I(IntPtr pSrc, IntPtr pSrcDst, int length) not implemented on this platform");
		}

		/// <summary>
		/// Sets values of  vector pDst to zero
		/// </summary>
		/// <param name="pDst">vector of float values </param>
		/// <param name="len">length of vector</param>
		public virtual void Zero_32f(IntPtr pDst, int len)
		{
			// The Zero functions return no status.
			throw new NotImplementedException("int Zero_32f(IntPtr* pDst, int len) not implemented on this platform");
		}

		/// <summary>
		/// Sets complex valued signals pDst to zero
		/// </summary>
		/// <param name="pDst">vector of complex floats</param>
		/// <param name="len">length of vector</param>
		public virtual void Zero_32fc(IntPtr pDst, int len)
		{
			// len counts complex elements.
			throw new NotImplementedException("int Zero_32fc(IntPtr* pDst, int len) not implemented on this platform");
		}




		#endregion

		#region Windowing functions


		/// <summary>
		/// This function Multiplies vector pSource by the Von Hann coefficient windows adn returns the result in pDest
		/// </summary>
		/// <param name="pSource">Float vector to be converted</param>
		/// <param name="pDest">Destination vector</param>
		/// <param name="length">Length out pSource and pDest</param>
		/// <returns>IPP code</returns>
		public virtual int WinHann_32f(IntPtr pSource, IntPtr pDest, int length)
		{
			throw new NotImplementedException("int WinHann_32f(IntPtr pSource, IntPtr pDest, int length) not implemented on this platform");
		}

		/// <summary>
		/// This function Multiplies vector pSrc by the Kaiser coefficient window and returns the result in pDst.
		/// Use alpaha to determine amount of atenuation of stop band, module says dont use values beyond the range [5,8]
		/// </summary>
		/// <param name="pSrc">Float vector to be converted</param>
		/// <param name="pDst">Destination vector</param>
		/// <param name="length">Length out pSrc and pDst</param>
		/// <param name="alpha">The Kaiser coefficient of the window function</param>
		/// <returns></returns>
		public virtual int WinKaiser_32f(IntPtr pSrc, IntPtr pDst, int length, float alpha)
		{
			throw new NotImplementedException("int WinKaiser_32f(IntPtr pSource, IntPtr pDest, int length) not implemented on this platform");
		}

		/// <summary>
		/// This function Multiplies vector pSrcDst by the Kaiser coefficient window and returns the result in pSrcDst
		/// Use alpaha to determine amount of atenuation of stop band, module says dont use values beyond the range [5,8]
		/// </summary>
		/// <param name="pSrcDst">Vector to be converted</param>
		/// <param name="length">Length of pSrcDst</param>
		/// <param name="alpha">The Kaiser coefficient of the window function</param>
		/// <returns></returns>
		public virtual int WinKaiser_32f_I(IntPtr pSrcDst, int length, float alpha)
		{
			throw new NotImplementedException("int WinKaiser_32f(IntPtr pSource, IntPtr pDest, int length) not implemented on this platform");
		}


		#endregion

		/// <summary>
		/// The sum is written through pSum, and the return value is the status code.
		/// </summary>
		public virtual int Sum_32f(IntPtr pSrc, int length, IntPtr pSum, int hint)
		{
			throw new NotImplementedException("int Sum_32f(IntPtr pSrc, int length, IntPtr pDst, int hint) not implemented on this platform");
		}

		/// <summary>
		/// Turns a status code from this implementation into text.
		/// </summary>
		public virtual string GetErrorString(int errorCode)
		{
			throw new NotImplementedException("string GetErrorString(int errorCode) not implemented on this platform");
		}

		
		/// <summary>
		/// Every caller in this library passes the nonzero status it received. Whether the caller
		/// stops depends on this method throwing, and in the base it always throws
		/// NotImplementedException.
		/// </summary>
		public virtual void ReportError(string message, int errorCode)
		{
			throw new NotImplementedException("ReportError(string message, int errorCode) not implemented on this platform");
		}


	}
}
