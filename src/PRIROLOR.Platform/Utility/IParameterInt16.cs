using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterInt16</B>, supports the ParameterScalar class.
    /// </summary>
    [Guid("3D569706-2225-4d66-8EDC-E7A551680330")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterInt16 : IParameter, IParameterLock
    {
        /// <summary>
        /// All three members use short. An int variable needs an explicit cast; an int literal
        /// within short range does not.
        /// </summary>
        short UndefinedValue { get; set; }
        short Value { get; set; }

        bool Validate(short value);
    }
}
