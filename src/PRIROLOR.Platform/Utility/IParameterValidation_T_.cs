using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterValidation&lt;T&gt;</B>: a validation rule for parameters with values of type T.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterValidation<T> : IParameterValidation
    {
    }
}
