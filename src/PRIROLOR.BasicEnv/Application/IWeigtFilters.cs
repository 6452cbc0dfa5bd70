/*
 * Indexed uint table, read as WeigtFilt(i) for i below Length(); internal by default.
 */
namespace PRIROLOR.BasicEnv.Application
{
    interface IWeigtFilters
    {
        uint WeigtFilt(int i);
        int Length();
    }
}
