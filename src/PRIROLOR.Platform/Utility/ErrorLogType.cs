namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The kind of an error log file: a text file or a zip file (files of the error log inside).
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public enum ErrorLogType
    {
        None = 0,
        Text = 1,
        Zip = 2
    }
}
