using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterCreateInformation&lt;T&gt;</B>: information necessary to create a new parameter with values of type T.
    /// </summary>
    [ComVisible( false )]
    public interface IParameterCreateInformation<T> : IParameterCreateInformation
    {
    }
}
