/*
 * Collection of ValueDomainListRecord entries supporting a membership test, add, remove, clear,
 * settable indexed access and a typed enumerator.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("D94B1485-706F-4708-83EB-B605FB904D6A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomainListCollection : ICollection
    {
        bool Exist(ValueDomainListRecord record);

        int Add(ValueDomainListRecord record);

        void Remove(ValueDomainListRecord record);

        void Clear();

        new IValueDomainListEnumerator GetEnumerator();

        ValueDomainListRecord this[int index] { get; set; }
    }
}
