using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterEnum&lt;T&gt;</B>, supports the ParameterEnum&lt;T&gt; class.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterEnum<T> : IParameter<T>, IParameterEnum
    {
    }
}
