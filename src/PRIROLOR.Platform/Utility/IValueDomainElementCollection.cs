/*
 * Indexed collection of domain elements with a typed enumerator, carrying before and after events
 * for Add and Remove.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("50CE2ADC-6411-4008-B7E1-E1009B0A10DC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomainElementCollection : ICollection
    {
        /// <summary>
        /// Before events use a separate handler type from the after events.
        /// </summary>
        event ValueDomainElementCollectionBeforeEventHandler BeforeAdd;

        event ValueDomainElementCollectionEventHandler AfterAdd;

        event ValueDomainElementCollectionBeforeEventHandler BeforeRemove;

        event ValueDomainElementCollectionEventHandler AfterRemove;
        
        bool Exist(IValueDomainElement element);
        int Add(IValueDomainElement element);
        void Remove(IValueDomainElement element);
        void Clear();
        new IValueDomainElementEnumerator GetEnumerator();

        IValueDomainElement this[int index] { get; set; }
    }
}
