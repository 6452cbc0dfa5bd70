/*
 * Describes one file of an error log, with its name, extension, owning log, primary and textual
 * flags and its content as bytes or as text, and raises property-change notifications.
 */
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLogFile : INotifyPropertyChanged
    {
        byte[] Binary { get; set; }
        string Extension { get; }
        string FullName { get; }
        bool IsPrimary { get; }
        bool IsTextual { get; }
        IErrorLog Log { get; }
        string Name { get; }
        string Text { get; set; }
        ErrorLogFileType Type { get; }
    }
}
