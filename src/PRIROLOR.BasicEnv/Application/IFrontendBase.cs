/*
 * Disposable contract that pairs Suspend with UnSuspend and exposes a Name.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IFrontendBase : System.IDisposable
    {
        void Suspend();
        void UnSuspend();
        string Name { get; }
    }
}
