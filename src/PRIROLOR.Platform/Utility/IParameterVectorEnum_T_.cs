using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorEnum&lt;T&gt;</B>, supports the ParameterVectorEnum&lt;T&gt; class.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterVectorEnum<T> : IParameterVector<T>, IParameterVectorEnum
    {
    }
}
