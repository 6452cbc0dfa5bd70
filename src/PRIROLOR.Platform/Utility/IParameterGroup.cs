using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterGroup</B>, supports the ParameterFactory class.
    /// </summary>
    [Guid("5AD657B1-1ADE-457d-A023-54975056FD36")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterGroup : IParameter, IParameterLock
    {
        /// <summary>
        /// Values is a plain object array, so its elements carry no static type and need casts.
        /// </summary>
        IParameterCollection Parameters { get; }
        object[] Values { get; }
    }
}
