using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Gives the standard parameter validation rules.
    /// </summary>
    [ComVisible(false)]
    public static class ParameterValidation
    {
        /// <summary>
        /// A rule that accepts every value of type T; it creates the parameters of ParameterFactory.
        /// </summary>
        public static IParameterValidation<T> NoValidation<T>()
        {
            return new NoValidation<T>();
        }
    }
}
