using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface for specialized unit sub-class: <code>Unit</code>.
	/// </summary>
	[Guid("52C22E88-F1F8-491c-97F7-84D0EE64589E")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitCOM
	{
		/// <summary>
		/// The text of the unit expression, e. g. 5 km/s, which is parsed into
		/// <code>Number</code> and <code>UnitParts</code>.
		/// </summary>
		[DispId(1610743808)]
		string Text {get; set;}
		/// <summary>
		/// Contains the <code>Text</code> equivalent/alias, but the COM interface contains
		/// this property instead of the latter.
		/// </summary>
		[DispId(1610743809)]
		string UnitText {get; set;}
		/// <summary>
		/// Contains the number preceding the unit, e. g. 5 in 5 km/s.
		/// </summary>
		[DispId(1610743810)]
		double Number {get; set;}
		/// <summary>
		/// Contains the unit parts of this unit.
		/// </summary>
		[DispId(1610743811)]
		ArrayList UnitParts {get;}
		/// <summary>
		/// Gets the type of this unit.
		/// </summary>
		[DispId(1610743812)]
		UnitType Type 
        {
			get;
		}
		/// <summary>
		/// Indicates whether the unit is simple, meaning it is not a combination of
		/// units like km/h but rather something like 'meter' or 'psi' or 'lb'.
		/// </summary>
		[DispId(1610743813)]
		bool IsSimple {get;}
		/// <summary>
		/// Contains the prefix component of the unit.
		/// </summary>
		[DispId(1610743814)]
		UnitSIPrefix Prefix {get;}
		/// <summary>
		/// Indicates whether the unit is read-only.
		/// </summary>
		[DispId(1610743815)]
		bool ReadOnly {get; set;}
		/// <summary>
		/// Gets or sets the physical quantity object of this unit.
		/// </summary>
		[DispId(1610743816)]
		IPhysicalQuantityCOM PhysicalQuantity
        {get; set;}
		/// <summary>
		/// Equals, IsCompatible and SIEquals take the managed IUnit type, not IUnitCOM. Keep every
		/// DispId value as it is, so that COM clients that bind by ID keep working.
		/// </summary>
		[DispId(1610743817)]
		bool Equals(IUnit unit);
		[DispId(1610743818)]
		bool IsCompatible(IUnit unit);
		[DispId(1610743819)]
		bool SIEquals(IUnit unit);
		/// <summary>
		/// prefixReduction picks the prefix strategy, and prefixesAllowed limits which prefixes may
		/// be chosen.
		/// </summary>
		[DispId(1610743820)]
		IUnit Normalize(UnitType type, UnitPrefixReduction prefixReduction,
			string prefixesAllowed, bool extractExponent);
		[DispId(1610743821)]
		IUnit Convert(IUnit unit);
		/// <summary>
		/// The returned conversion goes from this unit to unitTo.
		/// </summary>
		[DispId(1610743822)]
		IUnitConversion Conversion(IUnit unitTo);
		/// <summary>
		/// ToSI and FromSI convert a value between this unit and its SI form, in opposite
		/// directions.
		/// </summary>
		[DispId(1610743823)]
		double ToSI(double val);
		[DispId(1610743824)]
		double FromSI(double val);
		[DispId(1610743825)]
		IUnit Multiply(IUnit unit);
		[DispId(1610743826)]
		IUnit Divide(IUnit unit);
		/// <summary>
		/// The exponent is a double, so it can be a fraction, such as 0.5 for a square root.
		/// </summary>
		[DispId(1610743827)]
		IUnit Power(double exponent);
		[DispId(1610743828)]
		IUnit Sqrt();
		[DispId(1610743829)]
		IUnit Square();
		/// <summary>
		/// Gets the array of exponents of this unit converted to SI base unit exponents.
		/// </summary>
		[DispId(1610743830)]
		double[] SIExponents {get;}
		/// <summary>
		/// Gets the scale factor of this unit relative to its SI representation.
		/// </summary>
		[DispId(1610743831)]
		double SIScaleFactor {get;}
		/// <summary>
		/// An arbitrary user object associated with this unit.
		/// </summary>
		[DispId(1610743832)]
		object UserObject {get; set;}
	}
}
