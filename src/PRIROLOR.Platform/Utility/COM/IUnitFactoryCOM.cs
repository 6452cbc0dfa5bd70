/*
 * Dual COM interface for a unit factory with no modes property. Clients read the
 * physical-quantity, unit-info and prefix tables and create units, unit infos, parsers and
 * prefixes.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to factory object containing the tables as required by the factory.
	/// </summary>
	[Guid("AE4AB9B9-7D7A-45cd-91BF-579E16A0F765")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitFactoryCOM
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
		[DispId(1610743811)]
		IUnitCOM CreateUnit(string text);
		[DispId(1610743812)]
		IUnitCOM CreateUnitWithPhysicalQuantity(string text, IPhysicalQuantityCOM physicalQuantity);
		[DispId(1610743813)]
		IUnitInfoCOM CreateUnitInfo();
		/// <summary>
		/// Sets every unit-info field in one call, including the index and representations that
		/// CreateAddUnitInfo does not take.
		/// </summary>
		[DispId(1610743814)]
		IUnitInfoCOM CreateUnitInfoInitialized(string name, int index, UnitType type,
			bool caseSensitive, bool noPrefix, double number, string definition,
			string[] representations, string description);
		[DispId(1610743815)]
		void CreateAddUnitInfo(string name, UnitType type,
			bool caseSensitive, bool noPrefix, double number, string definition,
			string description);
		[DispId(1610743816)]
		IUnitParserCOM CreateUnitParser();
		[DispId(1610743817)]
		IUnitPrefixCOM CreateUnitPrefix();
		/// <summary>
		/// Scale is a power of 10, as IUnitPrefixCOM.Scale documents, so 6 stands for a factor of
		/// 10^6.
		/// </summary>
		[DispId(1610743818)]
		IUnitPrefixCOM CreateUnitPrefixInitialized(string name, int index, int scale,
			bool notPrefix, string description);
		/// <summary>
		/// Takes a single bool named gIsMass that selects the definition used for g.
		/// </summary>
		[DispId(1610743819)]
		void SetgDefinition(bool gIsMass);
	}
}
