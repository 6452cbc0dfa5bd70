namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The kind of content of one file of an error log.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public enum ErrorLogFileType
    {
        None = 0,
        Text,
        Trace,
        Content,
        Picture,
        Binary
    }
}
