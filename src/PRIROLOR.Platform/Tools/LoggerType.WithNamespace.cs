/*
 * Lists the logger scopes from None through Global; Last is an alias for Global, the final value.
 */
namespace PRIROLOR.Platform.Tools
{
    public enum LoggerType
    {
        None = 0,
        Class,
        Interface,
        Namespace,
        Assembly,
        Global,
        Last = Global
    }
}
