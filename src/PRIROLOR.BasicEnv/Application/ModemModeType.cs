/*
 * Modem modes with explicit values; no member has the value 1.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public enum ModemModeType
    {
        Disabled = 0,
        EnabledForGPRS_3GDialup = 2,
        Undefined = 3
    }
}
