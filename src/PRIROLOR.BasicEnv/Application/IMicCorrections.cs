/*
 * Internal contract for an indexed correction table, read as MicCorr(i) for i below Length(), plus
 * filter and limit values.
 */
namespace PRIROLOR.BasicEnv.Application
{
    internal interface IMicCorrections
    {
        int MicCorr(int i);
        int Length();
        bool PrIHFCalEnable { get; }
        int HPFnormal { get; }
        int HPFextended { get; }
        int OverloadLimit { get; }
        short[,] UnderrangeLimits { get; }
    }
}
