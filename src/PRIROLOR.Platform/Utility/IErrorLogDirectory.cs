namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A directory on the local machine holding error logs.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorLogDirectory
    {
        bool IsWritable { get; }
        IErrorLogCollection Logs { get; }
        string Path { get; }

        string ConstructNewErrorLogName(ErrorLogType type, string suffix);
        void Delete();
    }
}
