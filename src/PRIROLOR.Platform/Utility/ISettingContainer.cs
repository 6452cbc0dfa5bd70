/*
 * Declares a setting that is also a collection and a vector of settings; a string argument binds
 * to the ISetting indexer, so looking up a nested container by string needs a cast to object.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>ISettingContainer</B>.
    /// </summary>
    [ComVisible(false)]
    public interface ISettingContainer : ICollection, ISetting, IParameterVectorSetting
    {
        new ISettingEnumerator GetEnumerator();
        string[] Names { get; }
        string[] SavedNames { get; }
        ISetting this[string name] { get; }
        ISettingContainer this[object obj] { get; }
    }
}
