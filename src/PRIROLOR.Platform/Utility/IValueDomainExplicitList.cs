/*
 * Domain list element whose contents are set directly as an array of values and an array of their
 * texts.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("5F50D3E0-488D-430e-BA2F-8B8E349E0CD9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomainExplicitList : IValueDomainList, IValueDomainElement
    {
		object[] ListValues 
		{
			get;
			set;
		}

		string[] ListTexts 
		{
			get;
			set;
		}
    }
}
