using System;

namespace PRIROLOR.Platform.SignalAnalysis
{
	/// <summary>
	/// This class reprents the paramers for doing a multi-sine generation.
	/// </summary>
	/// <remarks>
	/// This class acts as a way to serialize the parameters for generating a
	/// multi-sine in a single class.
	/// 
	/// Note: Multi-sine generation for uByte precision is currently not supported.
	/// </remarks>
	public class SineParameters
	{
		/// <summary>
		/// Sine number.
		/// </summary>
		public int number;

		/// <summary>
		/// Sine magnitude.
		/// </summary>
		public double magnitude;

		/// <summary>
		/// Sine frequency.
		/// </summary>
		public double rfrequency;

		/// <summary>
		/// Array of sine phases.
		/// </summary>
		public IntPtr[] phases;

		/// <summary>
		/// SineParameter constructor.
		/// </summary>
		/// <param name="number">Sine number.</param>
		/// <param name="magnitude">Sine magnitude.</param>
		/// <param name="rfrequency">Sine relative frequency.</param>
		/// <param name="phases">Params array of pointers to the initial sine phases.</param>
		public SineParameters(int number, double magnitude, double rfrequency, params IntPtr[] phases)
		{
			this.number = number;
			this.magnitude = magnitude;
			this.rfrequency = rfrequency;
			// A fresh array is made, so later changes to the caller's array do not reach this one.
			// The IntPtr values are copied, so the phase memory they point to stays shared. A null
			// array throws here.
			this.phases = new IntPtr[phases.Length];
			phases.CopyTo(this.phases, 0);
		}
	}
}
