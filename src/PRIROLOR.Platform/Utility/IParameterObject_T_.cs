using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterObject&lt;T&gt;</B>, supports the ParameterObject&lt;T&gt; class.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterObject<T> : IParameter<T>, IParameterObject
    {
    }
}
