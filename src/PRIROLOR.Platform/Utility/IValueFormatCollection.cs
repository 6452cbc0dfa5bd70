/*
 * Collection of value formats hidden from COM, supporting a membership test, add, remove, clear,
 * settable indexed access and a typed enumerator.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface IValueFormatCollection : ICollection
    {
        bool Exist(IValueFormat element);

        int Add(IValueFormat element);

        void Remove(IValueFormat element);

        void Clear();

        new IValueFormatEnumerator GetEnumerator();

        IValueFormat this[int index] { get; set; }
    }
}
