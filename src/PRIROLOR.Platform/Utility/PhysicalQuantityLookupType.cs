using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The return value of a <code>GetCommon</code> method can be of type <code>Id</code> or <code>Name</code>.
	/// The Enumeration is also used as a mask for creating tables with <code>IPhysicalQuantity</code>
	/// objects. In that way the <code>Id</code> field and the <code>Name</code> field
	/// will be added to a corresponding table of <code>IPhysicalQuantity</code> objects.
	/// Normally if the in the table <code>Name</code> is missing for a certain physical quantity
	/// then the <code>Id</code> is used and vice versa. Every <code>IPhysicalQuantity</code> at least
	/// contains a non-empty <code>Id</code> field.
	/// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("5B29A21D-9D8E-4c43-88C6-AA73FE8BC64C")]
    [Flags]
	public enum PhysicalQuantityLookupType : int
	{
		/// <summary>
		/// The zero value, which as a mask means neither field is added.
		/// </summary>
		None = 0,
		/// <summary>
		/// Each value is a single bit, so Id and Name can be combined.
		/// </summary>
		Id = 0x0001,
		Name = 0x0002,
		/// <summary>
		/// All is Id | Name, which is 3 and requests both fields.
		/// </summary>
		All = Id | Name,
	}
}
