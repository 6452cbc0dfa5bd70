/*
 * Declares a COM-dual array of ISetting whose Value and indexer are get-only, unlike the other
 * vector interfaces; Validate(null) does not compile, being ambiguous between ISetting and
 * ISetting[].
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorSetting</B>.
    /// </summary>
    [Guid("E91DF405-A339-4724-AD11-B91419F9ECB1")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorSetting : IParameter, IParameterLock
    {
        ISetting[] Value { get; }
        ISetting this[int index] { get; }

        bool Validate(ISetting value);
        bool Validate(ISetting[] value);
    }
}
