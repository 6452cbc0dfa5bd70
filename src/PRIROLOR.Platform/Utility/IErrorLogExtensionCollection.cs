/*
 * Declares a collection of extension strings that maps each ErrorLogType to one extension, lets an
 * extension be created for a type, looks a type up from an extension, and reports collection
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLogExtensionCollection : ICollection<string>, ICollectionChange
    {
        string this[ErrorLogType type] { get; }
        void Create(ErrorLogType type, string extension);
        ErrorLogType GetErrorLogType(string extension);
    }
}
