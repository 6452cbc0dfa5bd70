using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Contains the names of the derived SI units in the metric system and also
	/// several bordering values like first and last for retrieving the others.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("FD4CAD6F-6E9B-4f09-8CF1-C4F9F22C181B")]
	public enum UnitSIDerived : int
	{
		/// <summary>
		/// The derived units start at 1000, which keeps their values apart from UnitSIBasic and
		/// UnitSIOther.
		/// </summary>
		First = 1000,
		g = 1000,
		Bq = 1001,
		C = 1002,
		Celsius = 1003,
		F = 1004,
		H = 1005,
		Hz = 1006,
		J = 1007,
		N = 1008,
		Ohm = 1009,
		Pa = 1010,
		rad = 1011,
		S = 1012,
		T = 1013,
		V = 1014,
		W = 1015,
		Wb = 1016,
		sr = 1017,
		Last = 1017
	}
}
