/*
 * Selects whether the project prefix is UserDefined (0) or FromDate (1).
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum ProjectPrefixSelectorType
    {
        UserDefined = 0,
        FromDate
    }
}
