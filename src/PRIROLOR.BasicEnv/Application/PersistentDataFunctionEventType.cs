/*
 * Function change events; Changed, with value 0, is the only kind.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PersistentDataFunctionEventType
    {
        Changed = 0
    }
}
