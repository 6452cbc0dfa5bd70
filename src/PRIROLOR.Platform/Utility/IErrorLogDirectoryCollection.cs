using System.Collections.Generic;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The error log directories known to the error handling manager; lookup is by path.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLogDirectoryCollection : ICollection<IErrorLogDirectory>, ICollectionChange
    {
        IErrorLogDirectory this[string path] { get; }
        IErrorLogDirectory Create(string path);
    }
}
