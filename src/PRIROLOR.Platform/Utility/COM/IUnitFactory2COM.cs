/*
 * Dual COM interface for a unit factory. Clients read the physical-quantity, unit-info and prefix
 * tables, create units, parsers, prefixes and unit infos, and get or set the UnitModes flags. It
 * has the same members as IUnitFactoryCOM plus Modes.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to factory object containing the modes and tables as required by the factory.
	/// </summary>
	[Guid("9A69F994-3818-4a83-A753-A252B405E3BE")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitFactory2COM
	{
		[DispId(1610743808)]
		IPhysicalQuantityTable PhysicalQuantityTable
		{
			get;
		}
		[DispId(1610743809)]
		IUnitInfoTable UnitTable
		{
			get;
		}
		[DispId(1610743810)]
		IUnitPrefixTable PrefixTable
		{
			get;
		}
		/// <summary>
		/// Takes a unit expression such as 5 km/s and returns it as an IUnitCOM.
		/// </summary>
		[DispId(1610743811)]
		IUnitCOM CreateUnit(string text);
		[DispId(1610743812)]
		IUnitCOM CreateUnitWithPhysicalQuantity(string text, IPhysicalQuantityCOM physicalQuantity);
		[DispId(1610743813)]
		IUnitInfoCOM CreateUnitInfo();
		[DispId(1610743814)]
		IUnitInfoCOM CreateUnitInfoInitialized(string name, int index, UnitType type,
			bool caseSensitive, bool noPrefix, double number, string definition,
			string[] representations, string description);
		/// <summary>
		/// Takes no index or representations and returns void, unlike CreateUnitInfoInitialized.
		/// </summary>
		[DispId(1610743815)]
		void CreateAddUnitInfo(string name, UnitType type,
			bool caseSensitive, bool noPrefix, double number, string definition,
			string description);
		[DispId(1610743816)]
		IUnitParserCOM CreateUnitParser();
		[DispId(1610743817)]
		IUnitPrefixCOM CreateUnitPrefix();
		[DispId(1610743818)]
		IUnitPrefixCOM CreateUnitPrefixInitialized(string name, int index, int scale,
			bool notPrefix, string description);
		[DispId(1610743819)]
		void SetgDefinition(bool gIsMass);
		/// <summary>
		/// UnitModes flags can be combined: GIsAcceleration | ConstructLabshopUnits gives 0x0009.
		/// </summary>
		[DispId(1610743820)]
		UnitModes Modes {get; set;}
	}
}
