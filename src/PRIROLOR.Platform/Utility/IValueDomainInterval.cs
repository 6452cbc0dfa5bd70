/*
 * Domain element bounded by Min and Max, each with a flag for whether the bound itself is
 * included. The bounds are typed as object so one interface serves every data type.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("68E1859A-CB60-49f7-97A2-97121BA49093")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomainInterval : IValueDomainElement
    {
        object Min
        {
            get;
            set;
        }

        bool MinInclusive
        {
            get;
            set;
        }

        object Max
        {
            get;
            set;
        }

        bool MaxInclusive
        {
            get;
            set;
        }
    }
}
