using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to specialized sub-class <code>UnitInfo</code>
	/// </summary>
	[Guid("1470D1A3-403A-4f16-AA5F-E5D19D71E054")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitInfoCOM
	{
		/// <summary>
		/// DispIds follow member order; adding a member in the middle would shift them for COM
		/// clients.
		/// </summary>
		[DispId(1610743808)]
		string Name {get;}
		[DispId(1610743809)]
		int Index {get;}
        /// <summary>
        /// Type of this unit, e. g. <code>UnitType.SIBasic</code> for '<i>meters</i>'
        /// or <code>UnitType.SIOther</code> for '<i>eV</i>'.
        /// </summary>
		[DispId(1610743810)]
		UnitType Type {get;}
		[DispId(1610743811)]
		bool CaseSensitive {get;}
		[DispId(1610743812)]
		bool NoPrefix {get;}
		/// <summary>
		/// Definition and Number describe the unit in terms of other units.
		/// </summary>
		[DispId(1610743813)]
		string Definition {get;}
        [DispId(1610743814)]
        double Number {get;}
		[DispId(1610743815)]
		string[] Representations {get;}
		[DispId(1610743816)]
		string Description {get;}
		/// <summary>
		/// Returns the managed IPhysicalQuantity type, not IPhysicalQuantityCOM.
		/// </summary>
		[DispId(1610743817)]
		IPhysicalQuantity PhysicalQuantity {get;}
	}
}
