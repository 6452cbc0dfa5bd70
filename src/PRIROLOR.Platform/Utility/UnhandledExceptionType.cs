/*
 * Lists the information categories used by Information and SetInformation, numbered from 1. Last
 * aliases TimeZone at 20, and Number is 21, so an array of Number entries can be indexed by any
 * category with None at 0.
 */
namespace PRIROLOR.Platform.Utility
{
    public enum UnhandledExceptionType
    {
        None = 0,
        ExceptionTrace = 1,
        CurrentProcess,
        CurrentThread,
        DotNet,
        Machine,
        Memory,
        Module,
        OperatingSystem,
        Platform,
        StackTrace,
        Store,
        Thread,
        ExecutingAssembly,
        EnvironmentVariables,
        Assemblies,
        SystemInformation,
        Screen,
        Globalization,
        InstalledFonts,
        TimeZone,
        Last = TimeZone,
        Number
    }
}
