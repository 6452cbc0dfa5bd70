/*
 * Bit flags for parameter classes, with powers of two from 0x1 to 0x10, so System | Output gives
 * 0x5.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Information box class/flags
    /// </summary>
    [Flags()]
    public enum ParameterClasses
    {
        None = 0x0,
        System = 0x1,
        Setup = 0x2,
        Output = 0x4,
        Save = 0x8,
        Postprocessing = 0x10
    }
}
