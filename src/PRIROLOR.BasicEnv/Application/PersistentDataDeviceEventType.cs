/*
 * Device change events; the only one defined is a name change, with value 0.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum PersistentDataDeviceEventType
    {
        NameChanged = 0
    }
}
