using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Data Descriptor category
	/// </summary>
	[Guid("8F563559-CA34-48f3-8CFA-C20E7BE9977B")]
	[Description("Data Descriptor category")]
	public enum DataDescriptorCategory : int
	{
		/// <summary>
		/// Recording category
		/// </summary>
		Recording = 0, 

		/// <summary>
		/// Signal Group category
		/// </summary>
		SignalGroup, 

		/// <summary>
		/// Signal category
		/// </summary>
		Signal, 

		/// <summary>
		/// Axis category
		/// </summary>
		Axis,

		/// <summary>
		/// Other category
		/// </summary>
		Other, 

		/// <summary>
		/// Number Of Categories
		/// </summary>
		NumberOfCategories
	}
}
