using System.Collections.Generic;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The error logs of one directory; lookup is by base name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLogCollection : ICollection<IErrorLog>, ICollectionChange
    {
        IErrorLogDirectory Directory { get; }

        IErrorLog this[string baseName] { get; }
        IErrorLog Create(string name);
    }
}
