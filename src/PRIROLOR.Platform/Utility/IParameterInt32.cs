using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterInt32</B>, supports the ParameterScalar class.
    /// </summary>
    [Guid("FC27E9D1-08BA-4081-9ACD-9EC65B592863")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterInt32 : IParameter, IParameterLock
    {
        /// <summary>
        /// All three members use int. A long argument needs an explicit cast, while short widens
        /// implicitly.
        /// </summary>
        int UndefinedValue { get; set; }
        int Value { get; set; }

        bool Validate(int value);
    }
}
