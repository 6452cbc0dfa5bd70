namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The error handling manager: application name, error log directories and file extensions.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IErrorHandlingManager
    {
        string ApplicationName { get; set; }
        IErrorLogDirectory CurrentDirectory { get; }
        IErrorLogDirectoryCollection Directories { get; }
        IErrorLogExtensionCollection FileExtensions { get; }

        void Save();
    }
}
