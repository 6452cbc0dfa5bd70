using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Type of a parameter.
	/// </summary>
	public enum ParameterType : int
	{
		/// <summary>
		/// Zero means no type has been set.
		/// </summary>
		Undefined = 0,
		Spectrum = 1,
		ACWeighted = 2,
		CZWeighted = 3,
	}
}
