/*
 * Lists the report elements whose state can be queried. Last aliases Details at 3, and Number, at
 * 4, is one past it.
 */
namespace PRIROLOR.Platform.Utility
{
    public enum UnhandledExceptionElement
    {
        None = 0,
        SendMail = 1,
        Restart,
        Details,
        Last = Details,
        Number
    }
}
