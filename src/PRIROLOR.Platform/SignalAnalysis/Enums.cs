namespace PRIROLOR.Platform.SignalAnalysis
{
	using System;
	using PRIROLOR.Platform.Data;
	
	/// <summary>
	/// Normalise flag used by FFT forward and inverse methods.
	/// </summary>
	public enum FFTNormaliseFlag
	{
		/// <summary>
		/// Divide forward FFT by N.
		/// </summary>
		DivForwardByN = 1,
		/// <summary>
		/// Divide inverse FFT by N.
		/// </summary>
		DivInverseByN = 2,
		/// <summary>
		/// Divide FFT by sqrt(N).
		/// </summary>
		DivBySqrtN = 4,
		/// <summary>
		/// Don't divide FFT.
		/// </summary>
		DivByOne = 8
	};

	/// <summary>
	/// IPP uses an optimization descriptor when running any of it's functions, 
	/// in order to optimize various aspects of a given execution (e.g. speed, precision).
	/// </summary>
	public enum HintAlgorithm
	{
		/// <summary>
		/// No specified hint processing descriptor.
		/// </summary>
	 	None = 0,
		/// <summary>
		/// Force hint processing descriptor to Fast.
		/// </summary>
		Fast = 1,
		/// <summary>
		/// Force hint processing descriptor to Accurate.
		/// </summary>
		Accurate = 2,
	};

	/// <summary>
	/// IPP Sine Method pointer declaration.
	/// </summary>
	/// <param name="pDest">Pointer to distination signal.</param>
	/// <param name="len">Length of the signal to generate.</param>
	/// <param name="magn">Magnitude of the signal (1-order amplitude).</param>
	/// <param name="rfreq">Frequency of the signal to generate.</param>
	/// <param name="pPhase">Pointer to the phase of the distinct signal to generate.</param>
	/// <param name="hint">Hint processing descriptor.</param>
	/// <returns>Return value from IPP Sine Method.</returns>
	internal delegate int SineDelegate(IntPtr pDest, int len, double magn, double rfreq, IntPtr pPhase, HintAlgorithm hint);

	/// <summary>
	/// IPP Malloc Method pointer declaration.
	/// </summary>
	/// <param name="len">Number of bytes to allocate in memory.</param>
	/// <returns>Pointer to the allocated block of memory.</returns>
	internal delegate IntPtr MallocDelegate(int len);
}
