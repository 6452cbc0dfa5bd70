/*
 * Defines the base descriptor contract: a read-only numeric type and a name, plus cloning through
 * ICloneable, exposed as a dual COM interface.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Base descriptor interface
    /// </summary>
    [Guid("FD2E870E-A7BC-494a-9E25-1CC877098F62")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDescriptor: ICloneable
    {
        #region Properties
        long Type {get;}
        string Name {get;}
        #endregion
    }
}
