using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Marks a class or interface type whose parameter values are saved as settings only when
    /// they are dirty, like value types (a parameter of any other class or interface type is always saved).
    /// </summary>
    [ComVisible(false)]
    public interface ISettingSupport
    {
    }
}
