using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterTimeSpan</B>, supports the ParameterScalar class.
    /// </summary>
    [Guid("29159B66-AC18-439b-B893-605BB81A6CC6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeSpan : IParameter, IParameterLock
    {
        /// <summary>
        /// All three members use TimeSpan, a value type, so none of them can receive null.
        /// </summary>
        TimeSpan UndefinedValue { get; set; }
        TimeSpan Value { get; set; }

        bool Validate(TimeSpan value);
    }
}
