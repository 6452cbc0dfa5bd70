using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Contains the names of the basic SI units in the metric system and also
	/// several bordering values like first and last for retrieving the others.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("93CBC507-F318-4ac8-8AB7-A294CA56E873")]
	public enum UnitSIBasic : int
	{
		/// <summary>
		/// First and Last mark the range to walk. They share values with kg and cd, so a value of 0
		/// prints as either name.
		/// </summary>
		First = 0,
		kg = 0,
		m = 1,
		s = 2,
		A = 3,
		K = 4,
		mol = 5,
		cd = 6,
		Last = 6
	}
}
