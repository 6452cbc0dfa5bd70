using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterSingle</B>, supports the ParameterScalar class.
    /// </summary>
    [Guid("D50B7386-1DF1-46be-8F21-53AB3954AEE6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterSingle : IParameter, IParameterLock
    {
        /// <summary>
        /// All three members use float. A double argument needs an explicit cast and may lose
        /// precision.
        /// </summary>
        float UndefinedValue { get; set; }
        float Value { get; set; }

        bool Validate(float value);
    }
}
