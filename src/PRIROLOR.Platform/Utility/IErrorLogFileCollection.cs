/*
 * Declares the file collection of one error log, with its primary and content files, lookup of a
 * file by name, and a Create method that takes a name, extension, file type and a primary flag.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLogFileCollection : ICollection<IErrorLogFile>, ICollectionChange
    {
        IErrorLogFile Content { get; }
        IErrorLog Log { get; }
        IErrorLogFile Primary { get; }

        IErrorLogFile this[string name] { get; }
        IErrorLogFile Create(string name, string extension, ErrorLogFileType type, bool isPrimary);
    }
}
