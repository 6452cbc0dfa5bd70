using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Specifies the strategy to use to select a different prefix. The selection is made on
	/// the basis of the numerical value preceeding the unit. The algorithm which prefix
	/// to choose is implemented in subclasses. 
	/// <br/> Normally the strategy 'Big' will be sufficient for most applications. 
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("B2CD1553-A8BF-4a7b-867A-EC147E27C996")]
	public enum UnitPrefixReduction : int 
	{
		/// <summary>
		/// The strategy is picked on the numeric value that comes before the unit.
		/// </summary>
		None = 0,
		Big = 1,
		Small = 2,
		Important = 3,
		/// <summary>
		/// Last aliases the highest strategy. If a strategy is added, move Last with it.
		/// </summary>
		NoChange = 4,
		Last = 4,
	}

}
