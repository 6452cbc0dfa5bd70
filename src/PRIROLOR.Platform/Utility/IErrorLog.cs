using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// One error log in an error log directory, made of one or more files.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLog : INotifyPropertyChanged
    {
        string BaseName { get; }
        IErrorLogDirectory Directory { get; }
        IErrorLogFileCollection Files { get; }

        void Delete();
        byte[] ReadFileContentBinary(IErrorLogFile file);
        string ReadFileContentText(IErrorLogFile file);
        void WriteFileContentBinary(IErrorLogFile file, byte[] content);
        void WriteFileContentText(IErrorLogFile file, string content);
    }
}
