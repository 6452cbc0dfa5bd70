using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to specialized sub-class <code>UnitConversion</code>
	/// </summary>
	[Guid("EA59C8A3-84D3-4f46-A68A-80047F09C0D6")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitConversionCOM
	{
		/// <summary>
		/// Contains the <code>IUnit</code> object containing the unit to be converted
		/// </summary>
		[DispId(1610743808)]
		IUnit UnitFrom {get; set;}
		/// <summary>
		/// Contains the <code>IUnit</code> containing the goal conversion unit.
		/// </summary>
		[DispId(1610743809)]
		IUnit UnitTo {get; set;}
		/// <summary>
		/// Converts a real (double) to another unit. Specify the unit to convert
		/// to beforehand by the <code>UnitTo</code> property.
		/// </summary>
		[DispId(1610743810)]
		double ConvertTo(double numberFrom);
		/// <summary>
		/// Converts a real (double) from another unit. 
		/// </summary>
		[DispId(1610743811)]
		double ConvertFrom(double numberTo);
	}
}
