/*
 * Flag set of unit factory modes that is visible to COM. Each member is a distinct bit, so values
 * combine with bitwise OR.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Modes of operation for the unit factory.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("D731752B-98D2-47ee-AE92-C812B8CA8457")]
    [Flags]
	public enum UnitModes : int
	{
		None = 0,
		GIsAcceleration = 0x0001,
		ParseLabshopTranslation = 0x0002,
		ParseLabshopPrefixWithNumber = 0x0004,
		ConstructLabshopUnits = 0x0008,
		DisallowGIsAcceleration = 0x0010,
		CalculateAndUsePhysicalQuantityExponents = 0x0020,
		/// <summary>
		/// All ORs the six flags together, giving 0x003F.
		/// </summary>
		All = GIsAcceleration | ParseLabshopTranslation | ParseLabshopPrefixWithNumber |
		ConstructLabshopUnits | DisallowGIsAcceleration | CalculateAndUsePhysicalQuantityExponents
	}
}
