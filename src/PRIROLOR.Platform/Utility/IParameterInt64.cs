using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterInt64</B>, supports the ParameterScalar class.
    /// </summary>
    [Guid("830924F5-34A5-4025-88AC-B8591D47977A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterInt64 : IParameter, IParameterLock
    {
        /// <summary>
        /// All three members use long. int and short arguments widen implicitly, so no further
        /// overloads are needed.
        /// </summary>
        long UndefinedValue { get; set; }
        long Value { get; set; }

        bool Validate(long value);
    }
}
