/*
 * Lock modes for persistent data objects: Shared (0) or Exclusive (1).
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PersistentDataLockType
    {
        Shared, Exclusive
    }
}
