using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to the specialized sub-class <code>PhysicalQuantity</code>
	/// </summary>
	[Guid("6A6A0406-14F2-4071-91D9-76B8A366AE6F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IPhysicalQuantityCOM
	{
		/// <summary>
		/// Compares this quantity's exponent array with compareExponents. The DispIds here are
		/// fixed and step by one per member; renumbering them breaks late-bound COM clients.
		/// </summary>
		[DispId(1610743808)]
		bool ExponentsEquals(double[] compareExponents);
		/// <summary>
		/// Identification string of this physical quantity, like Length or
		/// VoltageOverCurrent.
		/// </summary>
		[DispId(1610743809)]
		string Id {get;}
		/// <summary>
		/// The name of this physical quantity, e. g. voltage over current
		/// for VoltageOverCurrent
		/// </summary>
		[DispId(1610743810)]
		string Name {get;}
		/// <summary>
		/// Gets the array of exponents to be used for calculating the compatibility
		/// between units.
		/// </summary>
		[DispId(1610743811)]
		double[] Exponents {get;}
		/// <summary>
		/// Gets the standard unit for this particular physical quantity.
		/// </summary>
		[DispId(1610743812)]
		IUnitCOM StandardUnit {get;}
	}
}
