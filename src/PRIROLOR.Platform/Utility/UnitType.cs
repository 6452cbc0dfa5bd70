using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Contains the various types of units: basic SI, derived SI, other SI and user
	/// defined units.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("FF363710-8812-40f2-A55C-D8A2AD2C08B7")]
	public enum UnitType : int
	{
		/// <summary>
		/// Other units must never be given this type.
		/// </summary>
		None = 0,	// 0 don't use this unit
		SIBasic = 1,	// 1 SI units, basic ones only: m,s,kg,A, etc.
		SIDerived= 2,	// 2 SI units, derived ones only: V, J, N, C, Pa, Hz, etc.
		SIOther = 3,	// 3 SI units: eV, bar, b, Ci, R
		Other = 4,	// 4 Units specified by user: 'acre', Fahrenheit, kmh, etc.
		/// <summary>
		/// Last aliases Other. If a type is added, move Last with it.
		/// </summary>
		Last = 4,
	}
}
