using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Enumeration containing all the prefixes for the SI system. The powers
	/// of 10 are the values corresponding to the names of the prefixes.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("8B844A5F-5F7A-4cb4-889A-AEA7A259FF14")]
	public enum UnitSIPrefix : int
	{
		/// <summary>
		/// Each value is the power of ten for that prefix. For example, kilo is 3, which means a
		/// factor of 10^3 = 1000.
		/// </summary>
		yocto = -24,
		zepto = -21,
		atto = -18,
		femto = -15,
		pico = -12,
		nano = -9,
		micro = -6,
		milli = -3,
		centi = -2,
		deci = -1,
		/// <summary>
		/// unity and none are both 0, meaning no prefix. Enum.ToString may print either name.
		/// </summary>
		unity = 0,
		none = 0,
		deca = 1,
		hecto = 2,
		kilo = 3,
		mega = 6,
		giga = 9,
		tera = 12,
		peta = 15,
		exa = 18,
		zetta = 21,
		yotta = 24,
	}
}
