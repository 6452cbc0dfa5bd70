using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Physical Quantities are characterized by amplitude based quantities and
	/// power based quantities.
	/// </summary>
    [ComVisibleAttribute(false)]
    [Flags]
	public enum PhysicalQuantityCharacteristics : int
	{
		/// <summary>
		/// The zero value, which means neither kind is set.
		/// </summary>
		None = 0,
		Amplitude = 0x0001,
		Power = 0x0002,
		/// <summary>
		/// Every defined bit is set, so masking a value with All keeps only known characteristics.
		/// </summary>
		All = Amplitude | Power,
	}
}
