/*
 * Enumerator over setting type converters whose Current hides IEnumerator's object Current with a
 * typed one.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingTypeConvertibleEnumerator : IEnumerator
    {
        new ISettingTypeConvertible Current 
        {
            get;
        }
    }
}
