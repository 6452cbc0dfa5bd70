using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterString</B>, supports the ParameterScalar class.
    /// </summary>
    [Guid("D39C37B6-3C7D-4a97-BD33-443F9A02F0A7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterString : IParameter, IParameterLock
    {
        /// <summary>
        /// UndefinedValue is a separate string with its own setter, independent of Value.
        /// </summary>
        string UndefinedValue { get; set; }
        string Value { get; set; }

        bool Validate(string value);
    }
}
