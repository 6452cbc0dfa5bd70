using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterObject</B>, supports the ParameterObject class.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterObject : IParameter, IParameterLock
    {
    }
}
