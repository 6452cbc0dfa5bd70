using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>ISettingEnumerator</B>, supports the SettingCollection class.
    /// </summary>
    [ComVisible(false)]
    public interface ISettingEnumerator : IEnumerator
    {
        /// <summary>
        /// Hides IEnumerator.Current with the ISetting type, so foreach yields typed settings
        /// without casts.
        /// </summary>
        ISetting Current { get; }
    }
}
