/*
 * List element that adds a Step and a ListType from ParameterSteppedList.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("BE468B58-8CC6-4b83-8D90-1CCDECF1C99C")]
	public interface IValueDomainSteppedList : IValueDomainList, IValueDomainElement
    {
        object Step { get; set; }
        ParameterSteppedList ListType { get; set; }
    }
}
