using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterEnum</B>, supports the ParameterEnum class.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterEnum : IParameter, IParameterLock
    {
    }
}
