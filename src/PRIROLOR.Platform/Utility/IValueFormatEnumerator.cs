/*
 * Enumerator over value formats with Current typed as IValueFormat.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface IValueFormatEnumerator : IEnumerator
    {
        new IValueFormat Current { get; }
    }
}
