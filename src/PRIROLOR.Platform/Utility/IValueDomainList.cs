/*
 * Domain element whose values form a list read by index as a value and a text, with read-only Min
 * and Max.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("5EBDA719-F0D1-426f-B2B1-A0A430A6343A")]
    public interface IValueDomainList : IValueDomainElement
    {
        object Min { get; }
        object Max { get; }
        string ListText(int index);
        object ListValue(int index);
    }
}
