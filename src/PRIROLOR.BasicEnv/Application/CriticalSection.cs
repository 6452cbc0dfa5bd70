using System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A lock that is taken and released by separate calls; the same thread may take it again.
    /// </summary>
    public class CriticalSection
    {
        private readonly object lockObject = new object();

        public void Enter()
        {
            Monitor.Enter(lockObject);
        }

        /// <summary>
        /// Takes the lock only when it is free; returns whether it was taken.
        /// </summary>
        public bool TryEnter()
        {
            return Monitor.TryEnter(lockObject);
        }

        public void Leave()
        {
            Monitor.Exit(lockObject);
        }
    }
}
