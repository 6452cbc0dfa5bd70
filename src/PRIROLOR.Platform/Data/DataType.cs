/*
 * Lists the element types known to DataFormatUtil. Values run consecutively upward from Undefined
 * = 0 and Object = 1, so Short is 2 and String is 16.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Data Format data types
	/// </summary>
	[Description("Data Format data types")]
	[Guid("2693B122-D7BD-45f5-824E-CA12C0E5DFF4")]
	public enum DataType : int
	{
		Undefined = 0,
		Object = 1,
		Short,
		Int,
		Long,
		Float,
		Double,
		ComplexInt,
		ComplexLong,
		ComplexFloat,
		ComplexDouble,
		TimeSpan,
		Boolean,
		DateTime,
		DateTimeZone,
		Byte,
		String
	}
}
